using System.Diagnostics;
using System.IO;

namespace PRIRORA.Severity
{
    /// <summary>
    /// Opens the log file without truncating it, so new output is appended after existing bytes;
    /// FileShare.Read lets other readers open it meanwhile.
    /// </summary>
    public class WindowSerializer : TextWriterTraceListener
    {
        private readonly string filePath;

        public WindowSerializer(string filePath) :
            base(new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read))
            => (this.filePath) = (filePath);

        public string FilePath => filePath;
    }
}
