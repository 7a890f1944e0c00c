// Replacement for the mail library's mbox writer, written over MimeKit.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Aspose.Email.Storage.Mbox
{
    /// <summary>Writes messages to a stream in the mboxrd form: a "From " line with the sender and
    /// the date, the message with LF line ends and with one more '>' before any line matching
    /// ^>*From , then a blank line.</summary>
    public class MboxrdStorageWriter : IDisposable
    {
        private readonly Stream stream;
        private readonly bool leave_open;

        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            leave_open = leaveOpen;
        }

        public void WriteMessage(MailMessage message)
        {
            string sender = message.From == null || message.From.Address == "" ? "MAILER-DAEMON" : message.From.Address;
            DateTime date = message.Mime.Date.UtcDateTime;
            string separator = "From " + sender + " " + date.ToString("ddd MMM ", CultureInfo.InvariantCulture)
                + date.Day.ToString().PadLeft(2) + date.ToString(" HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\n";
            stream.Write(Encoding.ASCII.GetBytes(separator), 0, separator.Length);

            byte[] mime = message.ToUnixBytes();
            int start = 0;
            while (start < mime.Length)
            {
                int end = Array.IndexOf(mime, (byte)'\n', start);
                end = end < 0 ? mime.Length : end + 1;
                int i = start;
                while (i < end && mime[i] == '>')
                {
                    i++;
                }
                if (end - i >= 5 && Encoding.ASCII.GetString(mime, i, 5) == "From ")
                {
                    stream.WriteByte((byte)'>');
                }
                stream.Write(mime, start, end - start);
                start = end;
            }
            if (mime.Length > 0 && mime[mime.Length - 1] != '\n')
            {
                stream.WriteByte((byte)'\n');
            }
            stream.WriteByte((byte)'\n');
            stream.Flush();
        }

        public void Dispose()
        {
            stream.Flush();
            if (!leave_open)
            {
                stream.Dispose();
            }
        }
    }
}
