using System.Diagnostics;

namespace PRIRORA.Severity
{
    /// <summary>
    /// Class that corresponding to "FileTraceListener".
    /// </summary>
    public class BitmapEventArgsServerLayout : TextWriterTraceListener
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="path">Path to output file.</param>
        public BitmapEventArgsServerLayout(string path)
            : base(EmbeddedUtils.DriveSettings.SortReference(path, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read))
        {
        }
    }
}
