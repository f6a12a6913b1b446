/*
 * Trace listener that appends its output to a file named at construction and reports that file's
 * path.
 */
using System.Diagnostics;
using System.IO;

namespace PRIRORA.Severity
{
    public class BitmapSet : TextWriterTraceListener
    {
        private readonly string _filePath;
        /// <summary>
        /// Append mode creates a missing file and keeps earlier output. Read sharing lets other
        /// processes read the log while it stays open.
        /// </summary>
        public BitmapSet(string filePath) : base(new FileStream(filePath, FileMode.Append,
            FileAccess.Write, FileShare.Read))
        {
            _filePath = filePath;
        }

        public string FilePath => _filePath;
    }
}
