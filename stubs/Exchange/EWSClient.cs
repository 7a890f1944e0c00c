// Stand-in for the mail library's Exchange Web Services client. It does not talk to an Exchange
// server: the "server" is a local store folder, each mailbox a folder in it named by its address.
// Folders are directories, a folder's type is in its hidden ".type" file (Contact, Appointment
// or Task; mail without one), items are files (.eml mail, .vcf contacts, .ics appointments and
// tasks) and the names of the read mail items are listed in the folder's hidden ".read" file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Email.Calendar;
using Aspose.Email.Mapi;

namespace Aspose.Email.Clients.Exchange.WebService
{
    public interface IEWSClient
    {
        ExchangeMailboxInfo MailboxInfo { get; }
        /// <summary>When true, a '/' in a folder name walks nested folders; when false it is part
        /// of the name.</summary>
        bool UseSlashAsFolderSeparator { get; set; }

        ExchangeFolderInfoCollection ListSubFolders(string folderUri);
        ExchangeFolderInfo GetFolderInfo(string folderUri);
        bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folderInfo);
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName);
        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName, ExchangeFolderType folderType);

        ExchangeMessageInfoCollection ListMessages(string folderUri, int count);
        MailMessage FetchMessage(string messageUri);
        string AppendMessage(string folderUri, MailMessage message);
        void SetReadFlag(string messageUri, bool isRead);
        MapiContact GetContact(string contactUri);
        string CreateContact(string folderUri, MapiContact contact);
        Appointment FetchAppointment(string appointmentUri);
        string CreateAppointment(Appointment appointment, string folderUri);
        ExchangeTask FetchTask(string taskUri);
        string CreateTask(string folderUri, ExchangeTask task);
        MapiMessage FetchItem(string itemUri);
    }

    public static class EWSClient
    {
        /// <summary>Opens the mailbox named username in the store folder mailboxUri, creating its
        /// default folders when missing. The password is not checked.</summary>
        public static IEWSClient GetEWSClient(string mailboxUri, string username, string password)
        {
            return new FolderStoreClient(mailboxUri, username);
        }
    }

    internal class FolderStoreClient : IEWSClient
    {
        private const string TypeFile = ".type";
        private const string ReadFile = ".read";
        private static readonly string[] ItemExtensions = { ".eml", ".vcf", ".ics" };

        public ExchangeMailboxInfo MailboxInfo { get; }
        public bool UseSlashAsFolderSeparator { get; set; } = true;

        public FolderStoreClient(string storePath, string address)
        {
            string store = Path.GetFullPath(storePath).TrimEnd(Path.DirectorySeparatorChar);
            string root = Directory.Exists(store) ? FindChild(store, address) : null;
            if (root == null)
            {
                throw new Exception("No mailbox for " + address + " in the store " + store + ".");
            }
            MailboxInfo = new ExchangeMailboxInfo
            {
                RootUri = root,
                InboxUri = DefaultFolder(root, "Inbox", ExchangeFolderType.Note),
                ContactsUri = DefaultFolder(root, "Contacts", ExchangeFolderType.Contact),
                CalendarUri = DefaultFolder(root, "Calendar", ExchangeFolderType.Appointment),
                TasksUri = DefaultFolder(root, "Tasks", ExchangeFolderType.Task)
            };
        }

        public ExchangeFolderInfoCollection ListSubFolders(string folderUri)
        {
            var folders = new ExchangeFolderInfoCollection();
            foreach (string name in Names(Directory.GetDirectories(folderUri)))
            {
                folders.Add(GetFolderInfo(Path.Combine(folderUri, name)));
            }
            return folders;
        }

        public ExchangeFolderInfo GetFolderInfo(string folderUri)
        {
            string typeFile = Path.Combine(folderUri, TypeFile);
            ExchangeFolderType type;
            if (!File.Exists(typeFile) || !Enum.TryParse(File.ReadAllText(typeFile).Trim(), true, out type))
            {
                type = ExchangeFolderType.Note;
            }
            return new ExchangeFolderInfo
            {
                Uri = folderUri,
                DisplayName = Unescape(Path.GetFileName(folderUri)),
                FolderType = type,
                TotalCount = Items(folderUri).Count()
            };
        }

        public bool FolderExists(string parentFolderUri, string folderName, out ExchangeFolderInfo folderInfo)
        {
            string folder = parentFolderUri;
            foreach (string name in Split(folderName))
            {
                folder = FindChild(folder, name);
                if (folder == null)
                {
                    folderInfo = null;
                    return false;
                }
            }
            folderInfo = GetFolderInfo(folder);
            return true;
        }

        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName)
        {
            return CreateFolder(parentFolderUri, folderName, ExchangeFolderType.Note);
        }

        /// <summary>Creates the folder, and with slash separation the missing folders on the way
        /// (all of folderType); folders that exist are kept as they are.</summary>
        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName, ExchangeFolderType folderType)
        {
            string folder = parentFolderUri;
            foreach (string name in Split(folderName))
            {
                string parent = folder;
                folder = FindChild(parent, name);
                if (folder == null)
                {
                    folder = Path.Combine(parent, Escape(name));
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, TypeFile), folderType.ToString());
                }
            }
            return GetFolderInfo(folder);
        }

        public ExchangeMessageInfoCollection ListMessages(string folderUri, int count)
        {
            var read = ReadNames(folderUri);
            var messages = new ExchangeMessageInfoCollection();
            foreach (string item in Items(folderUri).Take(count))
            {
                messages.Add(new ExchangeMessageInfo
                {
                    UniqueUri = item,
                    MessageInfoType = ItemType(item),
                    IsRead = read.Contains(Path.GetFileName(item))
                });
            }
            return messages;
        }

        public MailMessage FetchMessage(string messageUri)
        {
            using (var stream = File.OpenRead(messageUri))
            {
                return MailMessage.Load(stream);
            }
        }

        /// <summary>Writes the message as a new unread .eml and returns its uri.</summary>
        public string AppendMessage(string folderUri, MailMessage message)
        {
            string path = NewItemPath(folderUri, ".eml");
            message.Mime.WriteTo(path);
            return path;
        }

        public void SetReadFlag(string messageUri, bool isRead)
        {
            string folder = Path.GetDirectoryName(messageUri);
            var read = ReadNames(folder);
            if (isRead)
            {
                read.Add(Path.GetFileName(messageUri));
            }
            else
            {
                read.Remove(Path.GetFileName(messageUri));
            }
            File.WriteAllLines(Path.Combine(folder, ReadFile), read.OrderBy(name => name, StringComparer.Ordinal));
        }

        public MapiContact GetContact(string contactUri)
        {
            return new MapiContact(File.ReadAllText(contactUri));
        }

        public string CreateContact(string folderUri, MapiContact contact)
        {
            return WriteItem(folderUri, ".vcf", contact.Content);
        }

        public Appointment FetchAppointment(string appointmentUri)
        {
            return new Appointment(File.ReadAllText(appointmentUri));
        }

        public string CreateAppointment(Appointment appointment, string folderUri)
        {
            return WriteItem(folderUri, ".ics", appointment.ToICalendar());
        }

        public ExchangeTask FetchTask(string taskUri)
        {
            return new ExchangeTask(File.ReadAllText(taskUri));
        }

        public string CreateTask(string folderUri, ExchangeTask task)
        {
            return WriteItem(folderUri, ".ics", task.Text);
        }

        /// <summary>The item as an Outlook item: IPM.Note with its MIME text (read flag set when
        /// read), IPM.Contact, IPM.Appointment or IPM.Task with its vCard or iCalendar text.</summary>
        public MapiMessage FetchItem(string itemUri)
        {
            string text = File.ReadAllText(itemUri);
            switch (ItemType(itemUri))
            {
                case MessageInfoType.Contact:
                    return new MapiContact(text);
                case MessageInfoType.Appointment:
                    return new MapiMessage("IPM.Appointment", text);
                case MessageInfoType.Task:
                    return new MapiMessage("IPM.Task", text);
                default:
                    var message = new MapiMessage("IPM.Note", text);
                    if (ReadNames(Path.GetDirectoryName(itemUri)).Contains(Path.GetFileName(itemUri)))
                    {
                        message.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);
                    }
                    return message;
            }
        }

        private string DefaultFolder(string root, string name, ExchangeFolderType type)
        {
            string folder = FindChild(root, name) ?? Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            string typeFile = Path.Combine(folder, TypeFile);
            if (!File.Exists(typeFile))
            {
                File.WriteAllText(typeFile, type.ToString());
            }
            return folder;
        }

        /// <summary>The folder names of a name given to FolderExists or CreateFolder.</summary>
        private IEnumerable<string> Split(string folderName)
        {
            if (!UseSlashAsFolderSeparator)
            {
                return new[] { folderName };
            }
            return folderName.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The subfolder shown as name (ignoring case, as Exchange does), or null.</summary>
        private static string FindChild(string folderUri, string name)
        {
            string found = Names(Directory.GetDirectories(folderUri))
                .FirstOrDefault(child => string.Equals(Unescape(child), name, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : Path.Combine(folderUri, found);
        }

        /// <summary>The item files of a folder, by name.</summary>
        private static IEnumerable<string> Items(string folderUri)
        {
            return Names(Directory.GetFiles(folderUri))
                .Where(name => ItemExtensions.Contains(Path.GetExtension(name).ToLowerInvariant()))
                .Select(name => Path.Combine(folderUri, name));
        }

        /// <summary>The names of the given paths, hidden (dot) ones left out, in a stable order.</summary>
        private static IEnumerable<string> Names(string[] paths)
        {
            return paths.Select(Path.GetFileName).Where(name => !name.StartsWith(".")).OrderBy(name => name, StringComparer.Ordinal);
        }

        private static MessageInfoType ItemType(string itemUri)
        {
            switch (Path.GetExtension(itemUri).ToLowerInvariant())
            {
                case ".vcf":
                    return MessageInfoType.Contact;
                case ".ics":
                    return File.ReadAllText(itemUri).IndexOf("BEGIN:VTODO", StringComparison.OrdinalIgnoreCase) >= 0
                        ? MessageInfoType.Task
                        : MessageInfoType.Appointment;
                default:
                    return MessageInfoType.Message;
            }
        }

        private static HashSet<string> ReadNames(string folderUri)
        {
            string readFile = Path.Combine(folderUri, ReadFile);
            var names = new HashSet<string>(StringComparer.Ordinal);
            if (File.Exists(readFile))
            {
                names.UnionWith(File.ReadAllLines(readFile).Select(line => line.Trim()).Where(line => line != ""));
            }
            return names;
        }

        private static string WriteItem(string folderUri, string extension, string text)
        {
            string path = NewItemPath(folderUri, extension);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>A free path for a new item, numbered after the folder's item count.</summary>
        private static string NewItemPath(string folderUri, string extension)
        {
            for (int number = Items(folderUri).Count() + 1; ; number++)
            {
                string path = Path.Combine(folderUri, number.ToString("D6") + extension);
                if (!File.Exists(path))
                {
                    return path;
                }
            }
        }

        /// <summary>A folder name as kept on disk: '%', '/' and '\' escaped.</summary>
        private static string Escape(string name)
        {
            return name.Replace("%", "%25").Replace("/", "%2F").Replace("\\", "%5C");
        }

        private static string Unescape(string name)
        {
            return name.Replace("%2F", "/").Replace("%5C", "\\").Replace("%25", "%");
        }
    }
}
