// Replaces SautinSoft's UseOffice (which drives Microsoft Office); LibreOffice's soffice does the conversion, headless.
using System;
using System.Diagnostics;
using System.IO;
using Stubs.Pdf;

namespace SautinSoft
{
    public class UseOffice
    {
        public enum eDirection
        {
            DOC_to_PDF,
            DOCX_to_PDF,
            RTF_to_PDF,
            XLS_to_PDF,
            XLSX_to_PDF,
            PPT_to_PDF,
        }

        private const string Soffice = "soffice";

        // soffice hands its work to any instance already running on the same profile, so this
        // process keeps a profile of its own and converts one file at a time.
        private static readonly string ProfileDirectory = Path.Combine(Path.GetTempPath(), "UseOffice-" + Process.GetCurrentProcess().Id);
        private static readonly object ConversionLock = new object();

        /// <summary>Returns 0 when soffice can be run, 1 when not.</summary>
        public int InitWord() => CanRunSoffice();

        /// <summary>Returns 0 when soffice can be run, 1 when not.</summary>
        public int InitExcel() => CanRunSoffice();

        /// <summary>Returns 0 when soffice can be run, 1 when not.</summary>
        public int InitPowerPoint() => CanRunSoffice();

        /// <summary>
        /// Converts source to the PDF file target and returns 0. soffice picks the import filter from
        /// the file itself, so direction only names the kind of file. Returns 1, and leaves target
        /// as it was, when no PDF comes out.
        /// </summary>
        public int ConvertFile(string sourcePath, string destPath, eDirection direction)
        {
            string source = ExternalProgram.NativePath(sourcePath);
            string target = ExternalProgram.NativePath(destPath);
            lock (ConversionLock)
            {
                string outDirectory = Path.Combine(ProfileDirectory, "out");
                if (Directory.Exists(outDirectory))
                {
                    Directory.Delete(outDirectory, true);
                }
                string[] arguments =
                {
                    "-env:UserInstallation=" + new Uri(ProfileDirectory).AbsoluteUri,
                    "--headless", "--convert-to", "pdf", "--outdir", outDirectory, source,
                };
                ExternalProgram.Run(Soffice, arguments, out _);
                string result = Path.Combine(outDirectory, Path.GetFileNameWithoutExtension(source) + ".pdf");
                if (!File.Exists(result))
                {
                    return 1;
                }
                File.Delete(target);
                File.Move(result, target);
            }
            return 0;
        }

        public void CloseWord() { }

        public void CloseExcel() { }

        public void ClosePowerPoint() { }

        private static int CanRunSoffice()
        {
            try
            {
                return ExternalProgram.Run(Soffice, new[] { "--version" }, out _) == 0 ? 0 : 1;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                return 1;
            }
        }
    }
}
