// Replacement for the mail library's message type, written over MimeKit (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Aspose.Email
{
    /// <summary>A mail message; the MIME message it wraps does the parsing and writing.</summary>
    public class MailMessage
    {
        internal MimeMessage Mime { get; }

        internal MailMessage(MimeMessage mime)
        {
            Mime = mime;
        }

        internal static MailMessage Load(Stream stream)
        {
            return new MailMessage(MimeMessage.Load(stream));
        }

        /// <summary>The first sender, or null when the message has none.</summary>
        public MailAddress From
        {
            get
            {
                MailboxAddress mailbox = Mime.From.Mailboxes.FirstOrDefault();
                return mailbox == null ? null : new MailAddress(mailbox);
            }
        }

        public IList<MailAddress> To
        {
            get { return Mime.To.Mailboxes.Select(m => new MailAddress(m)).ToList(); }
        }

        public string Subject
        {
            get { return Mime.Subject; }
        }

        /// <summary>The Date header in local time.</summary>
        public DateTime Date
        {
            get { return Mime.Date.LocalDateTime; }
        }

        public IList<Attachment> Attachments
        {
            get { return Mime.Attachments.Select(a => new Attachment(a)).ToList(); }
        }

        /// <summary>Writes the message in the form the options name, from the stream's
        /// position on.</summary>
        public void Save(Stream stream, SaveOptions options)
        {
            options.Write(this, stream);
            stream.Flush();
        }

        /// <summary>The MIME text with LF line ends, as the mbox and emlx forms want it.</summary>
        internal byte[] ToUnixBytes()
        {
            var buffer = new MemoryStream();
            Mime.WriteTo(new FormatOptions { NewLineFormat = NewLineFormat.Unix }, buffer);
            return buffer.ToArray();
        }
    }

    public class MailAddress
    {
        internal MailAddress(MailboxAddress mailbox)
        {
            Address = mailbox.Address;
            DisplayName = mailbox.Name ?? "";
        }

        public string Address { get; }
        public string DisplayName { get; }
    }

    /// <summary>An attached file or message.</summary>
    public class Attachment
    {
        private readonly MimeEntity entity;

        internal Attachment(MimeEntity entity)
        {
            this.entity = entity;
        }

        public string Name
        {
            get { return entity.ContentDisposition?.FileName ?? entity.ContentType.Name; }
        }

        /// <summary>Writes the decoded content to the file.</summary>
        public void Save(string path)
        {
            using (var file = File.Create(path))
            {
                if (entity is MimePart part)
                {
                    part.Content.DecodeTo(file);
                }
                else
                {
                    ((MessagePart)entity).Message.WriteTo(file);
                }
            }
        }
    }
}
