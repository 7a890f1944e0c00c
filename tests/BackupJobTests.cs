/*
 * Runs one backup job for each saving option against both source kinds, then checks what it wrote:
 * files on disk, a backup IMAP account, or the StandIn store. Each test logs in with a new window
 * through Jobs.Login, which lays out the source mail once per process. Jobs.Run gives each run its
 * own destination folder, so runs never read each other's output. The expected names and subjects
 * follow the three inbox messages of Jobs.Mail, and the bracketed number after a file name is the
 * message's position in its folder.
 */
using System.IO;
using System.Linq;
using All_Mail_Backup_V2;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using Xunit;

namespace All_Mail_Backup_V2.Tests
{
    /// <summary>One test a saving option, from an IMAP source (local Dovecot) and from an
    /// Exchange source (the stand-in's store), through the main window.</summary>
    public class BackupJobTests
    {
        /// <summary>
        /// Subjects of the three inbox messages, in the order Jobs.Mail appends them; tests compare
        /// against this order, so output has to keep folder order.
        /// </summary>
        static readonly string[] subjects = { "Quarterly Report", "Lunch plans", "Re: quarterly report" };

        /// <summary>
        /// The IMAP source calls its inbox "INBOX" and the Exchange kind calls it "Inbox"; the
        /// returned name is both the tree path that Jobs.Run ticks and the output subfolder under
        /// the destination.
        /// </summary>
        static string Inbox(string client)
        {
            return client == "IMAP Server" ? "INBOX" : "Inbox";
        }

        /// <summary>
        /// Backs up the inbox and its Projects subfolder as .msg files, then checks the names, the
        /// file type, the nesting of Projects and the log summary.
        /// </summary>
        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Msg(string client)
        {
            string inbox = Inbox(client);
            string destination = Jobs.Run(Jobs.Login(client), "MSG", new[] { inbox, inbox + "/Projects" });
            string[] files = Jobs.Files(Path.Combine(destination, inbox), "*.msg");
            Assert.Equal(new[] { "Lunch plans[2].msg", "Quarterly Report[1].msg", "Re: quarterly report[3].msg" }, files.Select(Path.GetFileName).OrderBy(f => f));
            // The path is quoted because file names hold spaces and a colon; the file tool has to
            // report the compound Outlook message format.
            Assert.Contains("CDFV2 Microsoft Outlook Message", Jobs.Shell("file", "\"" + files[0] + "\""));
            Assert.Single(Jobs.Files(Path.Combine(destination, inbox, "Projects"), "*.msg"));
            // Replace binds only to the last literal, which holds the only line break, so the
            // expected text uses the platform's newline like the log does; 3/3 counts only the
            // inbox's three messages.
            Assert.Contains("Folder Path: " + inbox + "\r\nItems Converted: 3/3".Replace("\r\n", System.Environment.NewLine), Jobs.Log());
        }

        /// <summary>
        /// The field pair after the folders picks date-then-subject naming, so names start with the
        /// message date.
        /// </summary>
        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Eml(string client)
        {
            string inbox = Inbox(client);
            string destination = Jobs.Run(Jobs.Login(client), "EML", new[] { inbox }, "cmbFileNaming", "Date(YYYY-MM-DD) + Subject");
            string[] files = Jobs.Files(Path.Combine(destination, inbox), "*.eml");
            // Because the date prefixes rise in folder order, the ordinal sort in Jobs.Files also
            // keeps folder order, so files[0] is the first message and the subjects below line up
            // with the subjects array.
            Assert.Equal("2026-03-10_Quarterly Report[1].eml", Path.GetFileName(files[0]));
            MimeMessage[] messages = files.Select(f => MimeMessage.Load(f)).ToArray();
            Assert.Equal(subjects, messages.Select(m => m.Subject));
            // Line endings are normalised because the saved file may use CRLF; TrimEnd drops the
            // trailing newline after the body.
            Assert.Equal("Meet at noon.\nFrom the cafe downstairs.", messages[1].TextBody.Replace("\r\n", "\n").TrimEnd());
            // The first message carries four attachments: the rtf, png, pdf and zip from
            // Jobs.Mail.
            Assert.Equal(4, messages[0].Attachments.Count());
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Emlx(string client)
        {
            string inbox = Inbox(client);
            string destination = Jobs.Run(Jobs.Login(client), "EMLX", new[] { inbox });
            string file = Jobs.Files(Path.Combine(destination, inbox), "*.emlx").Single(f => f.Contains("Lunch plans"));
            // An .emlx file starts with a line giving the message's byte length, then that many
            // message bytes, then a plist trailer. With a header line of "1234\n", line_end is 4,
            // the message is bytes 5 to 1238, and the remainder must contain "<plist".
            byte[] bytes = File.ReadAllBytes(file);
            int line_end = System.Array.IndexOf(bytes, (byte)'\n');
            int length = int.Parse(System.Text.Encoding.ASCII.GetString(bytes, 0, line_end).Trim());
            MimeMessage message = MimeMessage.Load(new MemoryStream(bytes, line_end + 1, length));
            Assert.Equal("Lunch plans", message.Subject);
            Assert.Contains("<plist", System.Text.Encoding.UTF8.GetString(bytes, line_end + 1 + length, bytes.Length - line_end - 1 - length));
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Html(string client)
        {
            string inbox = Inbox(client);
            // This naming puts the sender's bare address first, then subject, then date, joined by
            // underscores.
            string destination = Jobs.Run(Jobs.Login(client), "HTML", new[] { inbox }, "cmbFileNaming", "From + Subject +Date(YYYY-MM-DD)");
            string html = File.ReadAllText(Path.Combine(destination, inbox, "alice@example.com_Quarterly Report_2026-03-10[1].html"));
            // The sender header appears HTML-escaped, with the display name and the address in
            // angle brackets.
            Assert.Contains("Alice &lt;alice@example.com&gt;", html);
            Assert.Contains("Numbers are up.", html);
            // Attachments of all messages share one Attachments folder, named by message number
            // and then attachment index, which starts at 0 for this option.
            Assert.Equal(new[] { "[1][0]notes.rtf", "[1][1]chart.png", "[1][2]summary.pdf", "[1][3]archive.zip" }, Jobs.Files(Path.Combine(destination, inbox, "Attachments")).Select(Path.GetFileName));
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Mhtml(string client)
        {
            string inbox = Inbox(client);
            string destination = Jobs.Run(Jobs.Login(client), "MHTML", new[] { inbox });
            // An .mhtml page is a MIME message, so MimeKit loads it directly; its HTML body holds
            // both the mail header and the text.
            MimeMessage page = MimeMessage.Load(Path.Combine(destination, inbox, "Quarterly Report[1].mhtml"));
            Assert.Contains("Numbers are up.", page.HtmlBody);
            Assert.Contains("alice@example.com", page.HtmlBody);
            Assert.Equal(4, Jobs.Files(Path.Combine(destination, inbox, "Attachments")).Length);
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Mbox(string client)
        {
            // Each folder becomes a single .mbox named after the folder, inside that folder's
            // output directory.
            string inbox = Inbox(client);
            string destination = Jobs.Run(Jobs.Login(client), "MBOX", new[] { inbox, inbox + "/Projects" });
            string mbox = Path.Combine(destination, inbox, inbox + ".mbox");
            // The body line that begins with "From " must be written with a leading '>', or an
            // mbox reader would take it for the start of a new message.
            Assert.Contains("\n>From the cafe downstairs.", File.ReadAllText(mbox));
            // Parsing the file back has to give exactly the three messages, in folder order.
            MimeParser parser = new MimeParser(File.OpenRead(mbox), MimeFormat.Mbox);
            var read = new System.Collections.Generic.List<MimeMessage>();
            while (!parser.IsEndOfStream) read.Add(parser.ParseMessage());
            Assert.Equal(subjects, read.Select(m => m.Subject));
            Assert.True(File.Exists(Path.Combine(destination, inbox, "Projects", "Projects.mbox")));
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Pst(string client)
        {
            string inbox = Inbox(client);
            // Only the Exchange kind has Contacts, Calendar and Tasks folders to tick; the IMAP
            // source offers mail folders alone.
            string[] folders = client == "IMAP Server" ? new[] { inbox } : new[] { inbox, "Contacts", "Calendar", "Tasks" };
            string destination = Jobs.Run(Jobs.Login(client), "PST (MS Outlook)", folders);
            // The whole run produces one .pst named after the source account, at the destination
            // root; it is read as text so that subjects and item class names can be searched for.
            string pst = File.ReadAllText(Path.Combine(destination, Jobs.Source + ".pst"));
            foreach (string subject in subjects) Assert.Contains("Subject: " + subject, pst);
            if (client != "IMAP Server")
            {
                Assert.Contains("IPF.Contact", pst);
                Assert.Contains("IPM.Appointment", pst);
                Assert.Contains("IPM.Task", pst);
            }
        }

        /// <summary>
        /// Pre-fills the expected output path with 1 MiB of '#' (1 &lt;&lt; 20 characters), then
        /// runs the job into that same folder. A surviving "####" would mean the new file was
        /// written over the old one without cutting it to length. For MBOX, "{0}" is replaced by
        /// the inbox name, giving e.g. INBOX.mbox; the other names contain no braces and pass
        /// through string.Format unchanged.
        /// </summary>
        [Theory]
        [InlineData("MSG", "Lunch plans[2].msg")]
        [InlineData("EML", "Lunch plans[2].eml")]
        [InlineData("EMLX", "Lunch plans[2].emlx")]
        [InlineData("HTML", "Lunch plans[2].html")]
        [InlineData("MHTML", "Lunch plans[2].mhtml")]
        [InlineData("MBOX", "{0}.mbox")]
        public void Running_again_leaves_nothing_of_a_longer_earlier_file(string option, string file_name)
        {
            foreach (string client in new[] { "IMAP Server", "Exchange Server" })
            {
                string inbox = Inbox(client);
                // Each client gets its own new folder, so the second pass does not find the first
                // pass's output.
                string destination = Path.Combine(Path.GetTempPath(), "amb-tests-out", System.Guid.NewGuid().ToString("N"));
                string file = Path.Combine(destination, inbox, string.Format(file_name, inbox));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, new string('#', 1 << 20));
                // The txtDestination pair is applied after Run fills in its own new folder, so the
                // job writes into the pre-filled folder instead.
                Jobs.Run(Jobs.Login(client), option, new[] { inbox }, "txtDestination", destination);
                Assert.DoesNotContain("####", File.ReadAllText(file));
            }
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Imap(string client)
        {
            // The backup account is emptied first, since both runs below add to it and the counts
            // must start from zero.
            using (ImapClient backup = Jobs.Imap(Jobs.Backup)) Jobs.Clear(backup);
            string inbox = Inbox(client);
            // The first run copies the folders under a folder named after the source account; the
            // second, with chkSaveDefFolder, copies the inbox into the backup account's own INBOX.
            Jobs.Run(Jobs.Login(client), "IMAP Server", new[] { inbox, inbox + "/Projects" });
            Jobs.Run(Jobs.Login(client), "IMAP Server", new[] { inbox }, "chkSaveDefFolder", true);
            using (ImapClient backup = Jobs.Imap(Jobs.Backup))
            {
                IMailFolder copy = backup.GetFolder(Jobs.Source + "/" + inbox);
                copy.Open(FolderAccess.ReadOnly);
                // Fetching from 0 to -1 returns every message in the folder, in order.
                var summaries = copy.Fetch(0, -1, MessageSummaryItems.Envelope | MessageSummaryItems.Flags);
                Assert.Equal(subjects, summaries.Select(s => s.Envelope.Subject));
                // Read state has to survive the copy: only the second message, "Lunch plans", is
                // unread at the source.
                Assert.Equal(new[] { true, false, true }, summaries.Select(s => s.Flags.Value.HasFlag(MessageFlags.Seen)));
                IMailFolder projects = backup.GetFolder(Jobs.Source + "/" + inbox + "/Projects");
                // Status refreshes Count without opening the folder.
                projects.Status(StatusItems.Count);
                Assert.Equal(1, projects.Count);
                backup.Inbox.Open(FolderAccess.ReadOnly);
                // The three messages here come from the second run alone, because Clear left INBOX
                // empty.
                Assert.Equal(3, backup.Inbox.Count);
            }
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Exchange(string client)
        {
            // StandIn.ClearBackup is called before the run, so the subjects read back below come
            // from this run only.
            StandIn.ClearBackup();
            string inbox = Inbox(client);
            string[] folders = client == "IMAP Server" ? new[] { inbox } : new[] { inbox, "Contacts", "Calendar", "Tasks" };
            Jobs.Run(Jobs.Login(client), "Exchange Server", folders);
            // An IMAP source's inbox is expected in the backup's Inbox, and an Exchange source's
            // inbox under a folder named after the source account.
            string target = client == "IMAP Server" ? "Inbox" : Jobs.Source + "/Inbox";
            Assert.Equal(subjects, StandIn.Subjects(target));
            Assert.Equal(new[] { true, false, true }, StandIn.ReadFlags(target));
            if (client != "IMAP Server")
            {
                // CheckTyped gets the folder prefix the run wrote under: the source account's name
                // here, and an empty prefix after the run with chkSaveDefFolder, when mail lands
                // in the account's own Inbox.
                StandIn.CheckTyped(Jobs.Source + "/");
                Jobs.Run(Jobs.Login(client), "Exchange Server", folders, "chkSaveDefFolder", true);
                Assert.Equal(subjects, StandIn.Subjects("Inbox"));
                StandIn.CheckTyped("");
            }
        }
    }
}
