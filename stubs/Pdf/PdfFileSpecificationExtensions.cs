// Supplies PdfFileSpecification.Clear(), which iTextSharp.LGPLv2.Core lacks; the dictionary's own Keys and Remove do the work.
using System.Collections.Generic;

namespace iTextSharp.text.pdf
{
    public static class PdfFileSpecificationExtensions
    {
        /// <summary>
        /// Empties the file specification dictionary after it has been embedded. The writer has
        /// already written the file stream, and the attachment keeps the specification it wrote.
        /// </summary>
        public static void Clear(this PdfFileSpecification fileSpec)
        {
            foreach (PdfName key in new List<PdfName>(fileSpec.Keys))
            {
                fileSpec.Remove(key);
            }
        }
    }
}
