// Replaces SautinSoft's PdfVision; iTextSharp.LGPLv2.Core does the work, with System.Drawing (libgdiplus under Mono) reading the images iText cannot.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace SautinSoft
{
    public class PdfVision
    {
        /// <summary>
        /// Writes the pages of all the PDF files, in order, to outFile; returns 0. Every source is
        /// read before outFile is created, so a source that cannot be read leaves outFile as it
        /// was. Failures throw.
        /// </summary>
        public int MergePDFFileArrayToPDFFile(string[] arrInpFiles, string outFile)
        {
            var readers = new List<PdfReader>();
            try
            {
                foreach (string file in arrInpFiles)
                {
                    readers.Add(new PdfReader(File.ReadAllBytes(file)));
                }
                using (var stream = new FileStream(outFile, FileMode.Create))
                {
                    var document = new Document();
                    var copy = new PdfCopy(document, stream);
                    document.Open();
                    foreach (PdfReader reader in readers)
                    {
                        for (int page = 1; page <= reader.NumberOfPages; page++)
                        {
                            copy.AddPage(copy.GetImportedPage(reader, page));
                        }
                    }
                    document.Close();
                }
                return 0;
            }
            finally
            {
                foreach (PdfReader reader in readers)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Puts the image on an A4 page (landscape when the image is wider than tall), scaled down
        /// to fit inside the margins and centred; returns 0. Returns 1, and writes nothing, when the
        /// file cannot be read as an image.
        /// </summary>
        public int ConvertImageFileToPDFFile(string inpFile, string outFile)
        {
            Image image;
            try
            {
                image = LoadImage(File.ReadAllBytes(inpFile));
            }
            catch (Exception)
            {
                return 1;
            }
            Rectangle pageSize = image.Width > image.Height ? PageSize.A4.Rotate() : PageSize.A4;
            const float margin = 36;
            float width = pageSize.Width - 2 * margin;
            float height = pageSize.Height - 2 * margin;
            if (image.Width > width || image.Height > height)
            {
                image.ScaleToFit(width, height);
            }
            image.SetAbsolutePosition((pageSize.Width - image.ScaledWidth) / 2, (pageSize.Height - image.ScaledHeight) / 2);

            using (var stream = new FileStream(outFile, FileMode.Create))
            {
                var document = new Document(pageSize, margin, margin, margin, margin);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(image);
                document.Close();
            }
            return 0;
        }

        // iText reads JPEG, PNG and GIF itself; anything else (BMP, TIFF, ICO...) is re-saved as
        // PNG through System.Drawing first.
        private static Image LoadImage(byte[] data)
        {
            if (IsJpeg(data) || IsPng(data) || IsGif(data))
            {
                return Image.GetInstance(data);
            }
            using (var input = new MemoryStream(data))
            using (var bitmap = new System.Drawing.Bitmap(input))
            using (var png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                return Image.GetInstance(png.ToArray());
            }
        }

        private static bool IsJpeg(byte[] data) => data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;

        private static bool IsPng(byte[] data) => data.Length > 4 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';

        private static bool IsGif(byte[] data) => data.Length > 3 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F';
    }
}
