/*
 * Queues text written here and copies it to every registered writer on one background thread. Each
 * Write copies the caller's chars into an entry taken from a reusable pool and adds it to a
 * blocking queue. The thread started in the constructor takes entries in queue order, writes and
 * flushes each one to every writer, then clears it and returns it to the pool. Locking on this
 * instance guards the writer list across that loop, ResolveActivator and Encoding.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
  /// <summary>
  /// Multiplexes one text writer to several ones.
  /// </summary>
  public class EditorFactory : TextWriter
  {
    /// <summary>
    /// Pool of queue entries, so repeated writes reuse entry objects instead of allocating new
    /// ones.
    /// </summary>
    private readonly PageLoader<DatabaseTable> bufferList = new PageLoader<DatabaseTable>();
    private readonly List<TextWriter> uncheckSolution = new List<TextWriter>();
    private readonly BlockingCollection<DatabaseTable> render = new BlockingCollection<DatabaseTable>();
    /// <summary>
    /// Stays null until ChangeMemory is called, so errors on the writer thread are logged only
    /// after that call.
    /// </summary>
    private SeverityTraceSource Trace;

    public EditorFactory(string name, params TextWriter[] textWriters)
    {
      uncheckSolution.AddRange(textWriters);
      Thread thr = new Thread(OrderPackage);
      thr.Name = name;
      thr.IsBackground = true;
      thr.Start();
      ProjectResolver.ResolveActivator(thr);
    }

    public void ChangeMemory()
    {
      Trace = new SeverityTraceSource("MultiWriter", true);
    }

    public bool AttachNetwork(int timeout)
    {
      int endDt = Environment.TickCount;

      // Unchecked subtraction keeps elapsed time right when TickCount wraps, e.g. start
      // int.MaxValue-50 and now int.MinValue+49 gives 100.
      while (render.Any() && unchecked(Environment.TickCount - endDt) < timeout)
        Thread.Sleep(100);

      return !render.Any();
    }

    private void OrderPackage()
    {
      ProjectResolver.ResolveActivator();
      while (true)
      {
        DatabaseTable buffer;
        try
        {
          // Blocks until Write adds an entry.
          buffer = render.Take();
          lock (this)
          {
            // Holding the lock for the whole loop keeps ResolveActivator from changing the list
            // during enumeration.
            foreach (TextWriter writer in uncheckSolution)
            {
              writer.Write(buffer.Buf, buffer.Index, buffer.Count);
              writer.Flush();
            }
          }

          // Clears the entry before pooling it, so the pool does not hold the copied array.
          buffer.ListBuilder();
          bufferList.ListBuilder(buffer);
        }
        catch (Exception e)
        {
          if (Trace != null)
            Trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
          // Otherwise the loop goes on with the next entry.
          if (ProcessUtil.BuildSelection)
            throw;
        }
      }
    }

    public void ResolveActivator(TextWriter writer)
    {
      lock (this)
      {
        uncheckSolution.Add(writer);
      }
    }

    public override void Write(char[] buffer, int index, int count)
    {
      DatabaseTable buffer1 = bufferList.UncheckSolution();
      // The caller's chars are copied, so the caller may reuse its array at once.
      buffer1.Buf = new char[count];
      Array.Copy(buffer, index, buffer1.Buf, 0, count);
      buffer1.Index = 0;
      buffer1.Count = count;
      render.Add(buffer1);
    }

    public override void Write(char chr)
    {
      this.Write(new[] {chr});
    }

    public override Encoding Encoding
    {
      get
      {
        lock (this)
        {
          return uncheckSolution[0].Encoding;
        }
      }
    }

    private class DatabaseTable
    {
      public char[] Buf { get; set; }

      public int Index { get; set; }

      public int Count { get; set; }

      public void ListBuilder()
      {
        Buf = null;
        Index = 0;
        Count = 0;
      }
    }
  }
}
