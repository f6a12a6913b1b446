/*
 * Text trace listener whose base is built from AssistantInvokerRegistryTree.QuoteSymbol's result
 * for the path, with append, write and shared-read modes.
 */
using System.Diagnostics;
using System.IO;
using EmbeddedUtils;

namespace PRIRORA.Severity
{
public class FileLogTraceListener : TextWriterTraceListener
{
    public FileLogTraceListener(string path) :base(AssistantInvokerRegistryTree.QuoteSymbol(path, FileMode.Append, FileAccess.Write, FileShare.Read))
    {
            
    }
}
}
