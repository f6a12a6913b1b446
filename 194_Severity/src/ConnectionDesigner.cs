/*
 * A text-writer trace listener writing to the stream GroupQueue.NavigateActivator opens for
 * appending, shared for reading.
 */
namespace PRIRORA.Severity
{
    using System.Diagnostics;
    using System.IO;
    using EmbeddedUtils;

    public class ConnectionDesigner : TextWriterTraceListener
    {
        public ConnectionDesigner(string path) : base(GroupQueue.NavigateActivator(path, FileMode.Append, FileAccess.Write, FileShare.Read))
        {
        }
    }
}
