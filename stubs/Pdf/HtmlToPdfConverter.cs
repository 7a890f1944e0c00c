// Replaces NReco.PdfGenerator's HtmlToPdfConverter; Debian's wkhtmltopdf (/usr/bin/wkhtmltopdf) does the work.
using System;
using System.IO;
using Stubs.Pdf;

namespace NReco.PdfGenerator
{
    public class HtmlToPdfConverter
    {
        private const string WkHtmlToPdf = "/usr/bin/wkhtmltopdf";

        /// <summary>
        /// Renders the HTML file to a PDF file. Throws with wkhtmltopdf's message when no PDF comes
        /// out. Exit code 1 with a PDF written means only that part of the page (such as a "cid:"
        /// image) could not be loaded, so it counts as success. Debian's wkhtmltopdf is built
        /// against an unpatched Qt and cannot add a cover page, so coverHtml must be null.
        /// </summary>
        public void GeneratePdfFromFile(string htmlFilePath, string coverHtml, string outputPdfFilePath)
        {
            if (coverHtml != null)
            {
                throw new NotSupportedException("wkhtmltopdf built against an unpatched Qt cannot add a cover page.");
            }
            string pdfPath = ExternalProgram.NativePath(outputPdfFilePath);
            string[] arguments = { "-q", "--enable-local-file-access", ExternalProgram.NativePath(htmlFilePath), pdfPath };
            File.Delete(pdfPath);
            int exitCode = ExternalProgram.Run(WkHtmlToPdf, arguments, out string output);
            if (exitCode > 1 || !File.Exists(pdfPath) || new FileInfo(pdfPath).Length == 0)
            {
                throw new InvalidOperationException(string.Format("wkhtmltopdf failed (exit code {0}) on {1}: {2}", exitCode, htmlFilePath, output.Trim()));
            }
        }
    }
}
