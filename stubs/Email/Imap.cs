// Replacement for the mail library's IMAP client, written over MailKit.
using System;
using System.Collections.Generic;
using MailKit;
using MailKit.Security;
using MailKitImap = MailKit.Net.Imap;

namespace Aspose.Email.Clients
{
    /// <summary>None: plain; SSLImplicit: SSL from the start (port 993); Auto: STARTTLS when offered.</summary>
    public enum SecurityOptions
    {
        None,
        SSLImplicit,
        Auto
    }
}

namespace Aspose.Email.Clients.Imap
{
    [Flags]
    public enum ImapMessageFlags
    {
        IsRead = 1
    }

    public class ImapFolderInfo
    {
        internal ImapFolderInfo(string name, int total_message_count)
        {
            Name = name;
            TotalMessageCount = total_message_count;
        }

        /// <summary>The full path, with the server's delimiter.</summary>
        public string Name { get; }
        public int TotalMessageCount { get; }
    }

    public class ImapFolderInfoCollection : List<ImapFolderInfo>
    {
    }

    public class ImapMessageInfo
    {
        internal ImapMessageInfo(string unique_id, bool is_read)
        {
            UniqueId = unique_id;
            IsRead = is_read;
        }

        public string UniqueId { get; }
        public bool IsRead { get; }
    }

    public class ImapMessageInfoCollection : List<ImapMessageInfo>
    {
    }

    /// <summary>An IMAP account. It connects and logs in on the first call that needs the server;
    /// message calls act on the folder last selected, listed or appended to.</summary>
    public class ImapClient
    {
        private readonly string host;
        private readonly int port;
        private readonly string username;
        private readonly string password;
        private readonly SecurityOptions security_options;
        private readonly MailKitImap.ImapClient client = new MailKitImap.ImapClient();
        private IMailFolder folder;

        public ImapClient(string host, int port, string username, string password, SecurityOptions securityOptions)
        {
            this.host = host;
            this.port = port;
            this.username = username;
            this.password = password;
            security_options = securityOptions;
        }

        private MailKitImap.ImapClient Client
        {
            get
            {
                if (!client.IsConnected)
                {
                    SecureSocketOptions socket_options = security_options == SecurityOptions.SSLImplicit ? SecureSocketOptions.SslOnConnect
                        : security_options == SecurityOptions.Auto ? SecureSocketOptions.StartTlsWhenAvailable : SecureSocketOptions.None;
                    client.Connect(host, port, socket_options);
                    client.Authenticate(username, password);
                }
                return client;
            }
        }

        /// <summary>The hierarchy delimiter of the personal namespace, "" when there is none.</summary>
        public string Delimiter
        {
            get
            {
                char delimiter = Client.PersonalNamespaces[0].DirectorySeparator;
                return delimiter == '\0' ? "" : delimiter.ToString();
            }
        }

        /// <summary>Every folder of the account, all levels, including those that cannot be selected.</summary>
        public ImapFolderInfoCollection ListFolders()
        {
            var folders = new ImapFolderInfoCollection();
            foreach (IMailFolder mail_folder in Client.GetFolders(Client.PersonalNamespaces[0], StatusItems.Count, false))
            {
                folders.Add(new ImapFolderInfo(mail_folder.FullName, mail_folder.Count));
            }
            return folders;
        }

        /// <summary>The folder with its message count, or null when it is missing or cannot be selected.</summary>
        public ImapFolderInfo GetFolderInfo(string path)
        {
            IMailFolder mail_folder = Find(path);
            if (mail_folder == null || mail_folder.Attributes.HasFlag(FolderAttributes.NoSelect))
            {
                return null;
            }
            mail_folder.Status(StatusItems.Count);
            return new ImapFolderInfo(mail_folder.FullName, mail_folder.Count);
        }

        public bool ExistFolder(string path)
        {
            return Find(path) != null;
        }

        /// <summary>Creates the last part of the path under its parent; a path without the
        /// delimiter is created under the root.</summary>
        public void CreateFolder(string path)
        {
            string delimiter = Delimiter;
            int split = delimiter == "" ? -1 : path.LastIndexOf(delimiter[0]);
            IMailFolder parent = split < 0 ? Client.GetFolder(Client.PersonalNamespaces[0]) : Client.GetFolder(path.Substring(0, split));
            parent.Create(path.Substring(split + 1), true);
        }

        public void SelectFolder(string name)
        {
            Open(name);
        }

        public ImapMessageInfoCollection ListMessages(string folder_name)
        {
            var messages = new ImapMessageInfoCollection();
            foreach (IMessageSummary summary in Open(folder_name).Fetch(0, -1, MessageSummaryItems.UniqueId | MessageSummaryItems.Flags))
            {
                messages.Add(new ImapMessageInfo(summary.UniqueId.Id.ToString(), summary.Flags.Value.HasFlag(MessageFlags.Seen)));
            }
            return messages;
        }

        /// <summary>Fetches the message and marks it \Seen, as a plain BODY[] fetch does.</summary>
        public MailMessage FetchMessage(string unique_id)
        {
            UniqueId uid = UniqueId.Parse(unique_id);
            var message = new MailMessage(Current().GetMessage(uid));
            Current().AddFlags(uid, MessageFlags.Seen, true);
            return message;
        }

        public void RemoveMessageFlags(string unique_id, ImapMessageFlags flags)
        {
            if (flags.HasFlag(ImapMessageFlags.IsRead))
            {
                Current().RemoveFlags(UniqueId.Parse(unique_id), MessageFlags.Seen, true);
            }
        }

        /// <summary>Appends the message as read (\Seen) and opens that folder; returns the new uid.</summary>
        public string AppendMessage(string folder_name, MailMessage message)
        {
            UniqueId? uid = Open(folder_name).Append(message.Mime, MessageFlags.Seen, message.Mime.Date);
            return uid.Value.Id.ToString();
        }

        private IMailFolder Find(string path)
        {
            try
            {
                IMailFolder mail_folder = Client.GetFolder(path);
                return mail_folder.Attributes.HasFlag(FolderAttributes.NonExistent) ? null : mail_folder;
            }
            catch (FolderNotFoundException)
            {
                return null;
            }
        }

        private IMailFolder Open(string name)
        {
            if (folder == null || folder.FullName != name || !folder.IsOpen)
            {
                folder = Client.GetFolder(name);
                folder.Open(FolderAccess.ReadWrite);
            }
            return folder;
        }

        /// <summary>The folder last used, reopened if the connection was lost since.</summary>
        private IMailFolder Current()
        {
            return Open(folder.FullName);
        }
    }
}
