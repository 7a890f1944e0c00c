// Stand-in for the Exchange types of the mail library: they describe folders and items of a
// local folder store (see EWSClient.cs), not of a real Exchange server.
using System.Collections.Generic;

namespace Aspose.Email.Clients.Exchange
{
    /// <summary>The kind of items a folder holds; Note is mail.</summary>
    public enum ExchangeFolderType
    {
        Note,
        Contact,
        Appointment,
        Task
    }

    /// <summary>The kind of an item, taken from the item itself.</summary>
    public enum MessageInfoType
    {
        Message,
        Contact,
        Appointment,
        Task
    }

    /// <summary>A folder of the store: Uri is its full directory path.</summary>
    public class ExchangeFolderInfo
    {
        public string Uri { get; internal set; }
        public string DisplayName { get; internal set; }
        public ExchangeFolderType FolderType { get; internal set; }
        /// <summary>The number of items in the folder, subfolders not counted.</summary>
        public int TotalCount { get; internal set; }
    }

    public class ExchangeFolderInfoCollection : List<ExchangeFolderInfo>
    {
    }

    /// <summary>An item of a folder: UniqueUri is its full file path.</summary>
    public class ExchangeMessageInfo
    {
        public string UniqueUri { get; internal set; }
        public MessageInfoType MessageInfoType { get; internal set; }
        public bool IsRead { get; internal set; }
    }

    public class ExchangeMessageInfoCollection : List<ExchangeMessageInfo>
    {
    }

    /// <summary>The uris of a mailbox's root and default folders.</summary>
    public class ExchangeMailboxInfo
    {
        public string RootUri { get; internal set; }
        public string InboxUri { get; internal set; }
        public string ContactsUri { get; internal set; }
        public string CalendarUri { get; internal set; }
        public string TasksUri { get; internal set; }
    }

    /// <summary>A task, kept as its iCalendar (VTODO) text.</summary>
    public class ExchangeTask
    {
        internal string Text { get; }

        internal ExchangeTask(string text)
        {
            Text = text;
        }
    }
}
