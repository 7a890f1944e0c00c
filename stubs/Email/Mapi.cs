// Replacement for the mail library's MAPI types, written over MimeKit: an item with its message class, read flag and content.
using System;

namespace Aspose.Email.Mapi
{
    [Flags]
    public enum MapiMessageFlags
    {
        MSGFLAG_READ = 1
    }

    /// <summary>An Outlook item: IPM.Note for mail (content is its MIME text), IPM.Contact,
    /// IPM.Appointment or IPM.Task for the others (content is their vCard or iCalendar text).</summary>
    public class MapiMessage
    {
        public string MessageClass { get; }
        public MapiMessageFlags Flags { get; private set; }
        internal string Content { get; }

        internal MapiMessage(string message_class, string content)
        {
            MessageClass = message_class;
            Content = content;
        }

        public void SetMessageFlags(MapiMessageFlags flags)
        {
            Flags = flags;
        }

        public static MapiMessage FromMailMessage(MailMessage msg)
        {
            return new MapiMessage("IPM.Note", msg.Mime.ToString());
        }
    }

    /// <summary>A contact, its content a vCard.</summary>
    public class MapiContact : MapiMessage
    {
        internal MapiContact(string vcard) : base("IPM.Contact", vcard)
        {
        }
    }
}
