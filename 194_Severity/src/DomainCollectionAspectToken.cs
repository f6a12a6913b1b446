using System.Diagnostics;
using System.IO;

using EmbeddedUtils;

namespace PRIRORA.Severity
{
    /// <summary>
    /// A text listener on a file opened for writing while others may read it. Append writes
    /// after the end of any file that already exists.
    /// </summary>
    public class DomainCollectionAspectToken : TextWriterTraceListener
    {

        public DomainCollectionAspectToken(string path)
            : base(FileEditor.SortVector(path, FileMode.Append, FileAccess.Write, FileShare.Read))
        {
        }
    }

}
