/*
 * Merges several text readers into the inherited blocking character buffer. One background thread
 * per given reader reads a character at a time and stores it with AttachNetwork, so Read on this
 * object returns characters from all readers in arrival order. Each thread ends once its reader
 * returns -1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
  /// <summary>
  /// Multiplexes several text readers into one.
  /// </summary>
  public class ResourceCollection : AssistantCollection
  {
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("MultiReader", true);
    public ResourceCollection(params TextReader[] values)
    {
      foreach (TextReader reader in values)
      {
        // Each foreach iteration has its own reader variable, so each thread captures a different
        // reader.
        Thread thr = new Thread((ThreadStart)(() => OrderPackage(new PluginOptions(this, reader))));
        thr.IsBackground = true;
        thr.Name = "MultiReader TextReader Combiner";
        thr.Start();
        ProjectResolver.ResolveActivator(thr);
      }
    }

    private void OrderPackage(PluginOptions options)
    {
      ProjectResolver.ResolveActivator();
      while (true)
      {
        try
        {
          int read = options.textReader.Read();
          if (read == -1)
            return;
          char c = (char)read;
          // Blocks while 256 unread characters are buffered, pausing this reader until the
          // consumer reads.
          options.tabChangedArgs.AttachNetwork(c);
        }
        catch (Exception e)
        {
          Trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
          // Otherwise the loop tries the next read.
          if (ProcessUtil.BuildSelection)
            throw;
        }
      }
    }

    private struct PluginOptions
    {
      public ResourceCollection tabChangedArgs;
      public TextReader textReader;

      public PluginOptions(ResourceCollection tabChangedArgs, TextReader textReader)
      {
        this.tabChangedArgs = tabChangedArgs;
        this.textReader = textReader;
      }
    }
  }
}
