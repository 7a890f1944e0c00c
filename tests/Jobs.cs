/*
 * Shared helpers that drive the main window the way a user would: they fill controls by name, log
 * in, tick folders in the tree, check Start's preconditions and run its steps, then read back
 * logs, files and the output of external tools. LayOut writes the same mail from Mail into the
 * IMAP source account and into StandIn once per process, guarded by laid_out. Parallel test runs
 * are turned off, because the tests share those accounts, the global_var log paths and this static
 * state. Every IMAP account's password is its address's local part followed by "-pass".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using All_Mail_Backup_V2;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace All_Mail_Backup_V2.Tests
{
    /// <summary>
    /// Drives the main window as a person does: fills its fields, logs in, checks folders,
    /// and runs what Start runs; lays out the accounts the tests read from.
    /// </summary>
    public static class Jobs
    {
        /// <summary>
        /// The IMAP source and the IMAP backup accounts live on this one local server.
        /// </summary>
        public const string Host = "127.0.0.1";
        /// <summary>
        /// Kept as a string because it goes into a text box; Imap parses it.
        /// </summary>
        public const string Port = "10143";
        public const string Source = "source@example.com";
        public const string Backup = "backup@example.com";
        /// <summary>
        /// For the Exchange kinds this folder path is typed into the server field in place of a
        /// host.
        /// </summary>
        public static readonly string Store = Path.Combine(Path.GetTempPath(), "amb-tests-store");
        /// <summary>
        /// Static, so the layout happens once per process; if LayOut throws before setting it, the
        /// next Login tries again.
        /// </summary>
        static bool laid_out;

        /// <summary>
        /// Finds exactly one control with the given name, searching nested containers; Single
        /// throws when there is none or more than one. The value's type has to suit the control: a
        /// bool for a CheckBox, a DateTime for a DateTimePicker, an int to pick a ComboBox index or
        /// an item to select it, and otherwise a string for Text. For example, ("cmbPdfOption", 1)
        /// selects index 1, while ("cmbSavingOption", "PDF") selects the item "PDF".
        /// </summary>
        public static void Set(Control form, string name, object value)
        {
            Control control = form.Controls.Find(name, true).Single();
            if (control is CheckBox) ((CheckBox)control).Checked = (bool)value;
            else if (control is DateTimePicker) ((DateTimePicker)control).Value = (DateTime)value;
            else if (control is ComboBox && value is int) ((ComboBox)control).SelectedIndex = (int)value;
            else if (control is ComboBox) ((ComboBox)control).SelectedItem = value;
            else control.Text = (string)value;
        }

        /// <summary>Opens the window and logs in to the local Dovecot ("IMAP Server") or,
        /// for an Exchange kind, to the stand-in's store.</summary>
        public static frmMain Login(string client = "IMAP Server", string address = Source)
        {
            LayOut();
            global_var.license_demo = true;
            frmMain form = new frmMain();
            // Reading Handle creates the status label's native window handle even though the form
            // is never shown.
            IntPtr handle = form.statusLabel.Handle;
            // Exchange kinds get the Store path and an empty port, while the IMAP kind gets the
            // local host and port.
            bool ews = global_var.ews_clients.Contains(client);
            Set(form, "cmbSourceClient", client);
            Set(form, "txtSourceEmail", address);
            Set(form, "txtSourcePassword", "source-pass");
            Set(form, "txtSourceServer", ews ? Store : Host);
            Set(form, "txtSourcePort", ews ? "" : Port);
            form.login();
            return form;
        }

        /// <summary>
        /// Walks the folder tree from its roots, one '/'-separated text per level; each level must
        /// match exactly one node. "INBOX/Projects" finds the root node INBOX, then its child
        /// Projects.
        /// </summary>
        public static TreeNode Node(frmMain form, string text_path)
        {
            TreeNodeCollection nodes = form.tvFolders.Nodes;
            TreeNode node = null;
            foreach (string text in text_path.Split('/'))
            {
                node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
                nodes = node.Nodes;
            }
            return node;
        }

        /// <summary>Checks the folders (by their names in the tree, '/' between levels), chooses
        /// the saving option and the other fields, then runs Start's steps; returns the
        /// destination folder.</summary>
        public static string Run(frmMain form, string option, string[] folders, params object[] fields)
        {
            foreach (string folder in folders)
            {
                Node(form, folder).Checked = true;
            }
            // A new GUID-named folder under the temp path is created before it goes into
            // txtDestination, so the job always starts from an existing, empty folder.
            string destination = Path.Combine(Path.GetTempPath(), "amb-tests-out", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(destination);
            Set(form, "cmbSavingOption", option);
            Set(form, "txtDestination", destination);
            // When the saving option is itself a server kind, the backup account is filled in: the
            // same local IMAP server, or the Store path with no port for Exchange kinds.
            if (global_var.imap_clients.Contains(option) || global_var.ews_clients.Contains(option))
            {
                bool ews = global_var.ews_clients.Contains(option);
                Set(form, "txtBackupEmail", Backup);
                Set(form, "txtBackupPassword", "backup-pass");
                Set(form, "txtBackupServer", ews ? Store : Host);
                Set(form, "txtBackupPort", ews ? "" : Port);
            }
            // Extra fields come as name and value pairs and are set last, so they can override
            // anything set above, txtDestination included; an odd count throws at fields[i + 1].
            for (int i = 0; i < fields.Length; i += 2)
            {
                Set(form, (string)fields[i], fields[i + 1]);
            }
            // Start's check must report no mistake before prepare_backup and run_backup are
            // called, in that order.
            Assert.Null(form.get_start_mistake());
            form.prepare_backup();
            form.run_backup();
            // This is the folder Run created, even when a field pair pointed the job elsewhere.
            return destination;
        }

        public static string Log()
        {
            return File.ReadAllText(global_var.log_file_path);
        }

        public static string ErrorLog()
        {
            // A missing error log reads as empty, so tests can assert that no errors were logged.
            return File.Exists(global_var.error_log_file_path) ? File.ReadAllText(global_var.error_log_file_path) : "";
        }

        public static string[] Files(string folder, string pattern = "*")
        {
            // Ordinal ordering keeps the result the same under any culture, which the tests rely
            // on when they compare name arrays.
            return Directory.GetFiles(folder, pattern).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        public static string Shell(string program, string arguments)
        {
            // The program runs without a shell and its standard output is captured; the output is
            // read to the end before WaitForExit, so a full pipe cannot stall the child process.
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, UseShellExecute = false };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public static string PdfText(string pdf)
        {
            // The "-" argument makes pdftotext write its text to standard output.
            return Shell("pdftotext", "\"" + pdf + "\" -");
        }

        public static ImapClient Imap(string address)
        {
            ImapClient client = new ImapClient();
            client.Connect(Host, int.Parse(Port), SecureSocketOptions.None);
            client.Authenticate(address, address.Split('@')[0] + "-pass");
            return client;
        }

        /// <summary>Empties an IMAP account: every folder but INBOX is deleted, INBOX emptied.</summary>
        public static void Clear(ImapClient client)
        {
            // Longest full names go first, so a child such as "INBOX/Projects" is deleted before a
            // shorter parent; INBOX itself is kept.
            foreach (IMailFolder folder in client.GetFolders(client.PersonalNamespaces[0]).OrderByDescending(f => f.FullName.Length))
            {
                if (folder.FullName != "INBOX") folder.Delete();
            }
            client.Inbox.Open(FolderAccess.ReadWrite);
            // Only a non-empty inbox is flagged and expunged; every message is marked Deleted
            // silently, then removed.
            if (client.Inbox.Count > 0)
            {
                client.Inbox.AddFlags(Enumerable.Range(0, client.Inbox.Count).ToList(), MessageFlags.Deleted, true);
                client.Inbox.Expunge();
            }
        }

        /// <summary>
        /// Builds a plain-text message with the given attachments; the date string must include its
        /// offset, so DateTimeOffset.Parse keeps it as written.
        /// </summary>
        public static MimeMessage Message(string from, string to, string subject, string date, string body, params (string name, byte[] data)[] attachments)
        {
            BodyBuilder builder = new BodyBuilder { TextBody = body };
            foreach (var attachment in attachments)
            {
                builder.Attachments.Add(attachment.name, attachment.data);
            }
            MimeMessage message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(from));
            message.To.Add(MailboxAddress.Parse(to));
            message.Subject = subject;
            message.Date = DateTimeOffset.Parse(date);
            message.Body = builder.ToMessageBody();
            return message;
        }

        /// <summary>The mail both sources hold: INBOX (three messages, the first with an .rtf,
        /// a .png, a .pdf and a .zip, the second unread), INBOX/Projects (one unread, with a damaged
        /// .docx and .jpg), Bulk (22 messages), Broken (a message whose attachment's name is too
        /// long for a file, then a good one).</summary>
        public static MimeMessage[][] Mail()
        {
            byte[] rtf = System.Text.Encoding.ASCII.GetBytes(@"{\rtf1\ansi Attached notes text\par}");
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
            byte[] zip = new byte[22];
            zip[0] = 0x50; zip[1] = 0x4b; zip[2] = 5; zip[3] = 6;
            // The attachment name is 304 characters long: 300 letters plus ".zip".
            MimeMessage broken = Message("gina@example.com", "bob@example.com", "Broken one", "2026-03-14 12:00 +0000", "Attachment name too long for a file.", (new string('n', 300) + ".zip", zip));
            // The four arrays line up, by index, with the four folders LayOut creates: inbox,
            // Projects, Bulk and Broken.
            return new[]
            {
                new[]
                {
                    Message("Alice <alice@example.com>", "bob@example.com", "Quarterly Report", "2026-03-10 12:00 +0000", "Numbers are up.", ("notes.rtf", rtf), ("chart.png", png), ("summary.pdf", File.ReadAllBytes(SummaryPdf())), ("archive.zip", zip)),
                    Message("carol@example.com", "Dave@Example.com", "Lunch plans", "2026-03-11 12:00 +0000", "Meet at noon.\nFrom the cafe downstairs."),
                    Message("alice@example.com", "erin@example.com", "Re: quarterly report", "2026-03-12 12:00 +0000", "Thanks."),
                },
                new[] { Message("frank@example.com", "bob@example.com", "Project kickoff", "2026-03-13 12:00 +0000", "Kickoff on Monday.", ("plan.docx", new byte[] { 0x50, 0x4b, 3, 4, 20 }), ("photo.jpg", new byte[] { 0xff, 0xd8, 0xff, 0xe0 })) },
                Enumerable.Range(1, 22).Select(i => Message("bulk@example.com", "bob@example.com", "Bulk " + i, "2026-03-01 12:00 +0000", "Bulk body " + i)).ToArray(),
                new[] { broken, Message("gina@example.com", "bob@example.com", "Good one", "2026-03-14 12:00 +0000", "Fine.") },
            };
        }

        public static bool Unread(MimeMessage message)
        {
            // Unread state is decided by subject alone: these two messages are appended without
            // the Seen flag.
            return message.Subject == "Lunch plans" || message.Subject == "Project kickoff";
        }

        /// <summary>
        /// Writes a small HTML page and has wkhtmltopdf turn it into a real PDF, whose text the
        /// merge tests later look for; the files are rewritten on each call.
        /// </summary>
        static string SummaryPdf()
        {
            string html = Path.Combine(Path.GetTempPath(), "amb-tests-summary.html");
            string pdf = Path.ChangeExtension(html, ".pdf");
            File.WriteAllText(html, "<p>Summary attachment page</p>");
            Shell("wkhtmltopdf", "-q \"" + html + "\" \"" + pdf + "\"");
            return pdf;
        }

        /// <summary>Lays out the source accounts once: the Dovecot account and the stand-in's
        /// store, with the same mail; the backup accounts are emptied by the tests that fill them.</summary>
        static void LayOut()
        {
            if (laid_out) return;
            MimeMessage[][] mail = Mail();
            using (ImapClient client = Imap(Source))
            {
                // Clearing first removes anything left in the account by an earlier test process.
                Clear(client);
                IMailFolder root = client.GetFolder(client.PersonalNamespaces[0]);
                // Projects is created under the inbox, and Bulk and Broken at the top level; the
                // second argument marks each as able to hold messages.
                IMailFolder[] folders = { client.Inbox, client.Inbox.Create("Projects", true), root.Create("Bulk", true), root.Create("Broken", true) };
                // A container that holds no messages gets one subfolder, with a read copy of the
                // Projects message.
                root.Create("[Gmail]", false).Create("Sent Mail", true).Append(mail[1][0], MessageFlags.Seen);
                for (int i = 0; i < folders.Length; i++)
                {
                    foreach (MimeMessage message in mail[i])
                    {
                        folders[i].Append(message, Unread(message) ? MessageFlags.None : MessageFlags.Seen);
                    }
                }
            }
            // StandIn is given the same mail, so both source kinds offer identical content.
            StandIn.LayOut(mail);
            // Set only after both sources are laid out.
            laid_out = true;
        }
    }
}
