using System.IO;
using System.Linq;
using MimeKit;
using Xunit;

namespace All_Mail_Backup_V2.Tests
{
    /// <summary>Lays out and reads the Exchange stand-in's store by hand, as the README tells:
    /// a folder a mailbox, a directory a folder, .eml/.vcf/.ics items, ".type" and ".read" files.</summary>
    public static class StandIn
    {
        /// <summary>
        /// A mailbox is the directory named after its address under Jobs.Store.
        /// </summary>
        static string Mailbox(string address)
        {
            return Path.Combine(Jobs.Store, address);
        }

        static string Folder(string path)
        {
            return Path.Combine(Mailbox(Jobs.Backup), path.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// .type is written only when a type is given, so a second item in the same folder keeps
        /// the first item's marker; each "|" becomes a CRLF line break.
        /// </summary>
        static void Item(string folder, string name, string text, string type = null)
        {
            Directory.CreateDirectory(folder);
            if (type != null) File.WriteAllText(Path.Combine(folder, ".type"), type);
            File.WriteAllText(Path.Combine(folder, name), text.Replace("|", "\r\n"));
        }

        public static void LayOut(MimeMessage[][] mail)
        {
            if (Directory.Exists(Jobs.Store)) Directory.Delete(Jobs.Store, true);
            string source = Mailbox(Jobs.Source);
            // mail[i] supplies the messages for folders[i], so mail needs at least four rows in
            // this order.
            string[] folders = { "Inbox", "Inbox/Projects", "Bulk", "Broken" };
            for (int i = 0; i < folders.Length; i++)
            {
                string folder = Path.Combine(source, folders[i].Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(folder);
                for (int n = 0; n < mail[i].Length; n++)
                {
                    // D3 numbering gives 001.eml, 002.eml and so on, so file names sort in message
                    // order.
                    mail[i][n].WriteTo(Path.Combine(folder, (n + 1).ToString("D3") + ".eml"));
                }
                // Lists the read items by file name; for example, if only the second of three is
                // unread, .read holds 001.eml and 003.eml.
                File.WriteAllLines(Path.Combine(folder, ".read"), Enumerable.Range(1, mail[i].Length).Where(n => !Jobs.Unread(mail[i][n - 1])).Select(n => n.ToString("D3") + ".eml"));
            }
            Item(Path.Combine(source, "Contacts"), "harry.vcf", "BEGIN:VCARD|VERSION:3.0|FN:Harry Hill|EMAIL:harry@example.com|END:VCARD|", "Contact");
            Item(Path.Combine(source, "Contacts"), "iris.vcf", "BEGIN:VCARD|VERSION:3.0|FN:Iris Ives|EMAIL:iris@example.com|END:VCARD|");
            Item(Path.Combine(source, "Calendar"), "meeting.ics", "BEGIN:VCALENDAR|VERSION:2.0|PRODID:-//tests//EN|BEGIN:VEVENT|UID:1@example.com|DTSTAMP:20260301T120000Z|DTSTART:20260320T100000Z|DTEND:20260320T110000Z|SUMMARY:Planning meeting|BEGIN:VALARM|ACTION:DISPLAY|DESCRIPTION:Reminder|TRIGGER:-PT15M|END:VALARM|END:VEVENT|END:VCALENDAR|", "Appointment");
            Item(Path.Combine(source, "Tasks"), "report.ics", "BEGIN:VCALENDAR|VERSION:2.0|PRODID:-//tests//EN|BEGIN:VTODO|UID:2@example.com|DTSTAMP:20260301T120000Z|SUMMARY:File the report|END:VTODO|END:VCALENDAR|", "Task");
            // Emptying the backup mailbox last means every layout starts with an empty, existing
            // backup mailbox.
            ClearBackup();
        }

        public static void ClearBackup()
        {
            if (Directory.Exists(Mailbox(Jobs.Backup))) Directory.Delete(Mailbox(Jobs.Backup), true);
            Directory.CreateDirectory(Mailbox(Jobs.Backup));
        }

        public static string[] Subjects(string path)
        {
            return Jobs.Files(Folder(path), "*.eml").Select(f => MimeMessage.Load(f).Subject).ToArray();
        }

        public static bool[] ReadFlags(string path)
        {
            // A missing .read file counts every item as unread; the flags follow the Jobs.Files
            // order.
            string[] read = File.Exists(Path.Combine(Folder(path), ".read")) ? File.ReadAllLines(Path.Combine(Folder(path), ".read")) : new string[0];
            return Jobs.Files(Folder(path), "*.eml").Select(f => read.Contains(Path.GetFileName(f))).ToArray();
        }

        /// <summary>The contacts, the appointment (its reminder cleared) and the task, in the
        /// default folders or, under a root folder, in "root/Contacts" and its siblings.</summary>
        public static void CheckTyped(string root)
        {
            string[] names = { "Contacts", "Calendar", "Tasks" };
            // Under a root, each type sits in a subfolder named root + name with "/" encoded as
            // %2F; for example, root "Backup/" gives Contacts/Backup%2FContacts. Marker files
            // starting with "." are skipped.
            string[][] texts = names.Select(name => Jobs.Files(Folder(root == "" ? name : name + "/" + (root + name).Replace("/", "%2F"))).Where(f => !Path.GetFileName(f).StartsWith(".")).Select(File.ReadAllText).ToArray()).ToArray();
            // Each vCard is reduced to the name it contains, and Harry must come before Iris.
            Assert.Equal(new[] { "Harry Hill", "Iris Ives" }, texts[0].Select(t => t.Contains("Harry Hill") ? "Harry Hill" : t.Contains("Iris Ives") ? "Iris Ives" : t));
            Assert.Contains("SUMMARY:Planning meeting", texts[1].Single());
            // The saved appointment must no longer carry its reminder block.
            Assert.DoesNotContain("VALARM", texts[1].Single());
            Assert.Contains("BEGIN:VTODO", texts[2].Single());
        }
    }
}
