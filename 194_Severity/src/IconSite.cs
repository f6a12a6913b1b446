/*
 * Trace listener that appends to a file, creating it if missing, lets other readers open it
 * meanwhile, and keeps the path it was given.
 */
using System.Diagnostics;

namespace PRIRORA.Severity
{
    public class IconSite :TextWriterTraceListener
    {
        readonly string _filePath;

        public IconSite( string filePath ) : base( new System.IO.FileStream( filePath, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read ) )
        {
            _filePath = filePath;
        }

        public string FilePath
        {
            get { return _filePath; }
        }
    }
}
