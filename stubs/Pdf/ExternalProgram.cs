// Helper for the HtmlToPdfConverter and UseOffice stand-ins (replaces no library member): starts wkhtmltopdf or soffice and collects what they print.
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Stubs.Pdf
{
    internal static class ExternalProgram
    {
        /// <summary>
        /// The callers build paths with '\\'; Mono's file APIs map them under MONO_IOMAP=all, but a
        /// child program needs this system's separator.
        /// </summary>
        public static string NativePath(string path)
        {
            return Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Runs the program to its end and returns its exit code; output gets its standard output
        /// followed by its standard error.
        /// </summary>
        public static int Run(string program, string[] arguments, out string output)
        {
            var startInfo = new ProcessStartInfo(program, string.Join(" ", arguments.Select(Quote)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // Mono splits Arguments the way a POSIX shell would, without expanding anything, so inside
        // double quotes only '\\' and '"' need escaping.
        private static string Quote(string argument)
        {
            return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
