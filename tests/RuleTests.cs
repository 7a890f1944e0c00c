/*
 * Exercises the backup's rules with xUnit. Most tests log in with Jobs.Login, run a job with
 * Jobs.Run, then inspect the files under the destination it returns, the run and error logs, or
 * the source mailbox itself. File naming is checked by calling helpers.get_email_file_name
 * directly with a fixed sender, subject and date. The screen's checks are covered through
 * get_login_mistake, get_start_mistake and login. Expected counts and subjects depend on the mail
 * laid out in the INBOX, Bulk, Broken and [Gmail] folders.
 */
using System;
using System.IO;
using System.Linq;
using All_Mail_Backup_V2;
using MailKit;
using MailKit.Net.Imap;
using Xunit;

namespace All_Mail_Backup_V2.Tests
{
    /// <summary>The rules the jobs rest on: filters, file naming, Gmail's prefix, the demo's
    /// limit, read state, Stop, failing messages, and the screen's checks.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Returns the subjects of the .eml files under destination/folder in the order Jobs.Files
        /// lists them, so the filter assertions compare in that order.
        /// </summary>
        static string[] EmlSubjects(string destination, string folder)
        {
            return Jobs.Files(Path.Combine(destination, folder), "*.eml").Select(f => MimeKit.MimeMessage.Load(f).Subject).ToArray();
        }

        /// <summary>
        /// A null value selects the date filter, which uses the range 11 to 12 March 2026 instead
        /// of a text box; expected subjects are separated by "|" and must match case-insensitively
        /// filtered results.
        /// </summary>
        [Theory]
        [InlineData("chkDateFilter", null, "Lunch plans|Re: quarterly report")]
        [InlineData("chkFromFilter", "ALICE@example.com", "Quarterly Report|Re: quarterly report")]
        [InlineData("chkToFilter", "dave@EXAMPLE.com", "Lunch plans")]
        [InlineData("chkSubjectFilter", "QUARTERLY", "Quarterly Report|Re: quarterly report")]
        public void Filters_keep_only_matching_messages_whatever_the_case(string filter, string value, string expected)
        {
            frmMain form = Jobs.Login();
            // Each filter checkbox has a text box whose name swaps "chk" for "txt"; for example,
            // chkFromFilter pairs with txtFromFilter.
            string text_box = filter.Replace("chk", "txt");
            // fields is a flat list of control names, each followed by the value Jobs.Run gives
            // that control.
            object[] fields = value == null
                ? new object[] { filter, true, "dtpFromDate", new DateTime(2026, 3, 11), "dtpToDate", new DateTime(2026, 3, 12) }
                : new object[] { filter, true, text_box, value };
            string destination = Jobs.Run(form, "EML", new[] { "INBOX" }, fields);
            Assert.Equal(expected.Split('|'), EmlSubjects(destination, "INBOX"));
        }

        [Theory]
        [InlineData("Subject", "Hello")]
        [InlineData("Subject + Date(DD-MM-YYYY)", "Hello_09-03-2026")]
        [InlineData("From + Subject +Date(YYYY-MM-DD)", "a@b.c_Hello_2026-03-09")]
        [InlineData("Date(DD-MM-YYYY) + From + Subject", "09-03-2026_a@b.c_Hello")]
        [InlineData("Date(YYYY-MM-DD) + From + Subject", "2026-03-09_a@b.c_Hello")]
        [InlineData("Date(MM-DD-YYYY) + From + Subject", "03-09-2026_a@b.c_Hello")]
        [InlineData("Date(YYYY-MM-DD) + Subject", "2026-03-09_Hello")]
        [InlineData("Unknown", "")]
        public void File_naming_patterns(string option, string expected)
        {
            Assert.Equal(expected, helpers.get_email_file_name("a@b.c", "Hello", new DateTime(2026, 3, 9, 15, 0, 0), option, 20, 8));
        }

        [Fact]
        public void File_name_cuts_only_the_subject_to_fit_259_characters()
        {
            string subject = new string('s', 60);
            // With 200 and 9, a 60-character subject leaves 259 − 200 − 9 = 50 characters, so the
            // name is exactly 50 long.
            Assert.Equal(50, helpers.get_email_file_name("a@b.c", subject, DateTime.Now, "Subject", 200, 9).Length);
            // Sender and separator take 6 characters and "_2026-03-09" takes 11, leaving 50 − 17 =
            // 33 for the subject.
            Assert.Equal("a@b.c_" + new string('s', 33) + "_2026-03-09", helpers.get_email_file_name("a@b.c", subject, new DateTime(2026, 3, 9), "From + Subject +Date(YYYY-MM-DD)", 200, 9));
            // When 300 + 9 already exceed 259, the subject is dropped entirely but the address,
            // the date and both underscores remain.
            Assert.Equal("a@b.c__2026-03-09", helpers.get_email_file_name("a@b.c", "Hello", new DateTime(2026, 3, 9), "From + Subject +Date(YYYY-MM-DD)", 300, 9));
        }

        [Fact]
        public void Gmail_prefix_is_dropped_from_local_paths()
        {
            // Choosing both "[Gmail]" and "[Gmail]/Sent Mail" must put Sent Mail directly under
            // the destination and create no "[Gmail]" directory.
            string destination = Jobs.Run(Jobs.Login("Gmail"), "EML", new[] { "[Gmail]", "[Gmail]/Sent Mail" });
            Assert.Single(Jobs.Files(Path.Combine(destination, "Sent Mail"), "*.eml"));
            Assert.False(Directory.Exists(Path.Combine(destination, "[Gmail]")));
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Demo_backs_up_at_most_20_items_a_folder(string client)
        {
            // Bulk holds 22 messages, as the "20/22" log line shows, and the demo saves only the
            // first 20.
            string destination = Jobs.Run(Jobs.Login(client), "EML", new[] { "Bulk" });
            Assert.Equal(20, Jobs.Files(Path.Combine(destination, "Bulk"), "*.eml").Length);
            Assert.Contains("Items Converted: 20/22", Jobs.Log());
        }

        [Fact]
        public void Source_read_state_is_restored_after_the_backup()
        {
            // The source inbox is reopened read-only so the check itself cannot change the Seen
            // flags. Fetch(0, -1) takes every message, and the pattern seen, unseen, seen must
            // survive the backup.
            Jobs.Run(Jobs.Login(), "EML", new[] { "INBOX" });
            using (ImapClient source = Jobs.Imap(Jobs.Source))
            {
                source.Inbox.Open(FolderAccess.ReadOnly);
                var summaries = source.Inbox.Fetch(0, -1, MessageSummaryItems.Envelope | MessageSummaryItems.Flags);
                Assert.Equal(new[] { true, false, true }, summaries.Select(s => s.Flags.Value.HasFlag(MessageFlags.Seen)));
            }
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Stop_ends_the_backup_at_the_next_item(string client)
        {
            frmMain form = Jobs.Login(client);
            // The stop flag is raised on the first status change, so exactly one .eml must exist
            // across all subfolders even though two folders were chosen.
            form.statusLabel.TextChanged += (sender, e) => global_var.stop_conversion_flag = true;
            string destination = Jobs.Run(form, "EML", new[] { "Bulk", "Broken" });
            Assert.Single(Directory.GetFiles(destination, "*.eml", SearchOption.AllDirectories));
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void A_failing_message_is_logged_and_skipped(string client)
        {
            // IMAP writes HTML and Exchange writes PDF, so skipping a failed item is checked for
            // both. Broken holds two items: one must fail with PathTooLongException, and the other
            // must still be saved under a name containing "Good one[1]".
            string destination = Jobs.Run(Jobs.Login(client), client == "IMAP Server" ? "HTML" : "PDF", new[] { "Broken" });
            Assert.Contains(Jobs.Files(Path.Combine(destination, "Broken")), f => f.Contains("Good one[1]"));
            Assert.Contains("Items Converted: 1/2", Jobs.Log());
            Assert.Contains("PathTooLongException", Jobs.ErrorLog());
        }

        [Fact]
        public void Screen_reports_harmless_mistakes()
        {
            // The checks run in sequence; each Set clears the previous mistake so that the next
            // message surfaces.
            frmMain form = Jobs.Login();
            Assert.Null(form.get_login_mistake());
            Jobs.Set(form, "txtSourcePassword", "");
            Assert.Equal("Please enter the email address and the password.", form.get_login_mistake());
            // With credentials restored, the first start mistake is that no folder is checked.
            Assert.Equal("Please check at least one folder to back up.", form.get_start_mistake());
            Jobs.Node(form, "INBOX").Checked = true;
            Jobs.Set(form, "cmbSavingOption", "EML");
            Assert.Equal("Please choose a destination folder.", form.get_start_mistake());
            // Choosing "IMAP Server" as the saving option asks for the backup account's
            // credentials instead of a destination folder.
            Jobs.Set(form, "cmbSavingOption", "IMAP Server");
            Assert.Equal("Please enter the backup account's email address and password.", form.get_start_mistake());
            // A wrong password must make login throw rather than return a mistake message.
            Jobs.Set(form, "txtSourcePassword", "wrong");
            Assert.ThrowsAny<Exception>(() => form.login());
        }
    }
}
