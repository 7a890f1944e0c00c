/*
 * Runs the PDF saving option on the inbox for every source kind, PDF layout and attachments
 * option, sixteen cases in all, then reads the result with pdftotext, pdfdetach and iText's
 * PdfReader. With one PDF per message, each file is named after its message; with one per folder,
 * the single file is named after the folder. The second test uses Projects, whose attachments
 * cannot be converted.
 */
using System.IO;
using System.Linq;
using All_Mail_Backup_V2;
using iTextSharp.text.pdf;
using Xunit;

namespace All_Mail_Backup_V2.Tests
{
    /// <summary>The PDF job from both sources: one PDF per message (0) or per folder (1), with
    /// each attachments option: 0 embeds, 1 keeps files, 2 converts, 3 merges.</summary>
    public class PdfJobTests
    {
        [Theory]
        [InlineData("IMAP Server", 0, 0)]
        [InlineData("IMAP Server", 0, 1)]
        [InlineData("IMAP Server", 0, 2)]
        [InlineData("IMAP Server", 0, 3)]
        [InlineData("IMAP Server", 1, 0)]
        [InlineData("IMAP Server", 1, 1)]
        [InlineData("IMAP Server", 1, 2)]
        [InlineData("IMAP Server", 1, 3)]
        [InlineData("Exchange Server", 0, 0)]
        [InlineData("Exchange Server", 0, 1)]
        [InlineData("Exchange Server", 0, 2)]
        [InlineData("Exchange Server", 0, 3)]
        [InlineData("Exchange Server", 1, 0)]
        [InlineData("Exchange Server", 1, 1)]
        [InlineData("Exchange Server", 1, 2)]
        [InlineData("Exchange Server", 1, 3)]
        public void Pdf(string client, int pdf_option, int attachments_option)
        {
            string inbox = client == "IMAP Server" ? "INBOX" : "Inbox";
            // The two options are given as ints, so Set selects them by index.
            string destination = Jobs.Run(Jobs.Login(client), "PDF", new[] { inbox }, "cmbPdfOption", pdf_option, "cmbAttachmentsOption", attachments_option);
            string folder = Path.Combine(destination, inbox);
            string pdf = Path.Combine(folder, pdf_option == 0 ? "Quarterly Report[1].pdf" : inbox + ".pdf");
            string text = Jobs.PdfText(pdf);
            Assert.Contains("Quarterly Report", text);
            Assert.Contains("Numbers are up.", text);
            Assert.Contains("alice@example.com", text);
            if (pdf_option == 1)
            {
                Assert.Contains("Lunch plans", text);
                Assert.Single(Jobs.Files(folder, "*.pdf"));
            }
            else
            {
                Assert.Equal(3, Jobs.Files(folder, "*.pdf").Length);
            }
            string attachments = Path.Combine(folder, "Attachments");
            // The folder for attachments that were not converted exists only for some options;
            // when it is absent, the list is empty.
            string[] not_converted = Directory.Exists(Path.Combine(folder, "Not_Converted_Attachments")) ? Jobs.Files(Path.Combine(folder, "Not_Converted_Attachments")).Select(Path.GetFileName).ToArray() : new string[0];
            int pages = new PdfReader(pdf).NumberOfPages;
            // The message part is one page per message: three when the whole inbox is in one PDF,
            // one otherwise.
            int message_pages = pdf_option == 1 ? 3 : 1;
            if (attachments_option == 0)
            {
                Assert.False(Directory.Exists(attachments));
                // Embedding writes no Attachments folder; pdfdetach has to list all four
                // attachments inside the PDF.
                Assert.Contains("4 embedded files", Jobs.Shell("pdfdetach", "-list \"" + pdf + "\""));
            }
            else if (attachments_option == 1)
            {
                // Here the attachment index starts at 1, unlike the HTML option's 0.
                Assert.Equal(new[] { "[1][1]notes.rtf", "[1][2]chart.png", "[1][3]summary.pdf", "[1][4]archive.zip" }, Jobs.Files(attachments).Select(Path.GetFileName));
            }
            else if (attachments_option == 2)
            {
                // The rtf and png come out as PDFs and summary.pdf is kept as it is; the zip
                // cannot be converted and goes to the separate folder.
                Assert.Equal(new[] { "[1][1]notes.pdf", "[1][2]chart.pdf", "[1][3]summary.pdf" }, Jobs.Files(attachments).Select(Path.GetFileName));
                Assert.Contains("Attached notes text", Jobs.PdfText(Path.Combine(attachments, "[1][1]notes.pdf")));
                Assert.Equal(new[] { "[1][4]archive.zip" }, not_converted);
            }
            else
            {
                Assert.False(Directory.Exists(attachments));
                // Merging adds one page for each of the three converted attachments: 1 + 3 = 4
                // pages per message, or 3 + 3 = 6 for the folder PDF.
                Assert.Equal(message_pages + 3, pages);
                Assert.Contains("Attached notes text", text);
                Assert.Contains("Summary attachment page", text);
                Assert.Equal(new[] { "[1][4]archive.zip" }, not_converted);
            }
            Assert.Equal("", Jobs.ErrorLog());
        }

        [Theory]
        [InlineData("IMAP Server")]
        [InlineData("Exchange Server")]
        public void Attachments_that_fail_to_convert_are_kept_aside(string client)
        {
            string projects = Path.Combine(client == "IMAP Server" ? "INBOX" : "Inbox", "Projects");
            string destination = Jobs.Run(Jobs.Login(client), "PDF", new[] { projects }, "cmbPdfOption", 0, "cmbAttachmentsOption", 2);
            string folder = Path.Combine(destination, projects);
            // Both Projects attachments fail to convert, so they keep their names and go aside,
            // and the Attachments folder is left empty.
            Assert.Equal(new[] { "[1][1]plan.docx", "[1][2]photo.jpg" }, Jobs.Files(Path.Combine(folder, "Not_Converted_Attachments")).Select(Path.GetFileName));
            Assert.Empty(Jobs.Files(Path.Combine(folder, "Attachments")));
        }
    }
}
