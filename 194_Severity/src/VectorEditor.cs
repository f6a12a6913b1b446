namespace PRIRORA.Severity
{
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// This is our custom trace listener for producing log file
    /// </summary>
    public class VectorEditor : TextWriterTraceListener
    {
        /// <summary>
        /// Constructor sets base with a stream on the log file, opened for writing
        /// and shared for reading.
        /// </summary>
        /// <param name="path">Path of log file</param>
        public VectorEditor(string path)
            : base(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
        {
            // The path is kept only so FilePath can report it. FileShare.Read lets other processes
            // read the log while this listener holds it open for writing.
            this.filePath = path;
        }

        /// <summary>
        /// Backing field of FilePath
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// Property for the file path
        /// </summary>
        public string FilePath => this.filePath;
    }
}
