namespace PRIRORA.TermMan {
  using System;
  using System.Diagnostics;
  using System.Threading;
  using System.IO;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using PRIRORA.UtilsLib;
  using Utils;
  using System.Collections.Concurrent;

  /// <summary>
  /// Ring of 256 chars; byte positions wrap at 256, matching the buffer length, so
  /// no index check is needed.
  /// </summary>
  public class MultiReader: TextReader {
    byte writePos;
    byte readPos;
    char[] buffer = new char[256];
    Semaphore available = new Semaphore(0, Int32.MaxValue);
    Semaphore free = new Semaphore(256, 256);
    public MultiReader () {
    }
    // several threads call this function, one at a time
    public void Write(char value) {
      // Waits while 256 unread chars fill the ring.
      free.WaitOne();
      lock (buffer) {
        buffer[writePos++] = value;
      }
      // One permit per stored char, so Read blocks until a char exists.
      available.Release(1);
    }
    public override int Peek() {
      // Waits until a char has been written, and leaves it to Read.
      available.WaitOne();
      available.Release(1);
      return buffer[readPos];
    }
    public override int Read() {
      available.WaitOne();
      var value = buffer[readPos++];
      free.Release(1);
      return value;
    }
  }
  // combines multiple textreaders into one looking as console input
  public class MultiReader2: MultiReader {
    private static TraceSource ts;
    struct Arg {
      public MultiReader2 multiReader2;
      public TextReader tr;
      public Arg (MultiReader2 multiReader2, TextReader tr) {
        this.multiReader2 = multiReader2;
        this.tr = tr;
      }
    }
    public MultiReader2 (params TextReader [] trs) {
      foreach (var tr in trs) {
        var arg = new Arg (this, tr);
        // Each source gets its own background thread, so chars from different sources interleave
        // in arrival order.
        var thr = new Thread(() => run(arg));
        thr.IsBackground = true;
        thr.Name = "MultiReader TextReader Combiner";
        thr.Start();
        TextFileContext.ExitContext(thr);
      }
    }
    public static void setTraceSource (TraceSource ts0) {
      ts = ts0;
    }
    private void run (Arg arg) {
      TextFileContext.ExitContext();
      var multiReader = arg.multiReader2;
      var tr = arg.tr;
      while (true) {
        try {
          // Read returns -1 at end of input, which ends this thread.
          var c = tr.Read();
          if (c == -1) {
            return;
          }
          multiReader.Write((char)c);
        } catch (ObjectDisposedException) {
          // A disposed source throws on every read, which ends this thread.
          return;
        } catch (Exception ex) {
          if (ts != null) {
            ts.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
          }
          // Errors are logged and the loop continues unless ViewQueue is set, which ends this
          // thread.
          if (ProcessUtil.ViewQueue) {
            throw;
          }
        }
      }
    }
  }
  // implements console output from many threads: sends received char list to list of TextWriters each in separate thread
  public class MultiWriter: TextWriter {
    public MultiWriter (string threadName, params TextWriter [] tws) {
      textWriters.AddRange(tws);
      var thr = new Thread (run) {
        Name = threadName,
        IsBackground = true,
      };
      thr.Start();
      TextFileContext.ExitContext(thr);
    }
    private class Token {
      private char[] buf;
      private int index;
      private int count;
      public Token () {
      }
      public char[] Buf {
        get { return buf; }
        set { buf = value; }
      }
      public int Index {
        get { return index; }
        set { index = value; }
      }
      public int Count {
        get { return count; }
        set { count = value; }
      }
      public void initialize () {
        Buf = null;
        Index = 0;
        Count = 0;
      }
    }
    SolutionScope<Token> tokenScope = new SolutionScope<Token>();
    List<TextWriter> textWriters = new List<TextWriter> ();
    BlockingCollection<Token> queue = new BlockingCollection<Token> ();
    private static TraceSource ts;
    public static void setTraceSource (TraceSource ts0) {
      ts = ts0;
    }
    /// <summary>
    /// Polls every 100 ms; true only if the queue emptied before timeout. A token already taken but
    /// still being written is not counted.
    /// </summary>
    public bool join (int timeout) {
      var startTime = Environment.TickCount;
      while (queue.Any() && unchecked(Environment.TickCount - startTime) < timeout) {
        Thread.Sleep(100);
      }
      return !queue.Any();
    }
    private void run () {
      TextFileContext.ExitContext();
      while (true) {
        try {
          var token = queue.Take();
          // Same lock as add, remove and replace, so the writer set cannot change mid-token.
          lock (textWriters) {
            foreach (var tw in textWriters) {
              tw.Write(token.Buf, token.Index, token.Count);
              tw.Flush();
            }
          }
          // Cleared before returning to the pool so the copied buffer is not kept alive.
          token.initialize();
          tokenScope.endScope(token);
        } catch (Exception ex) {
          if (ts != null) {
            ts.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", ex);
          }
          if (ProcessUtil.ViewQueue) {
            throw;
          }
        }
      }
    }
    public void add (TextWriter tw0) {
      lock (textWriters) {
        textWriters.Add(tw0);
      }
    }
    public void remove (TextWriter tw0) {
      lock (textWriters) {
        textWriters.Remove(tw0);
      }
    }
    public void replace (TextWriter tw0, TextWriter tw1) {
      lock (textWriters) {
        var index = textWriters.IndexOf(tw0);
        if (index >= 0) {
          textWriters[index] = tw1;
        }
      }
    }
    public override void Write(char[] buffer, int index, int count) {
      var token = tokenScope.newScope();
      // The chars are copied, so callers may reuse the buffer at once.
      token.Buf = new char[count];
      Array.Copy(buffer, index, token.Buf, 0, count);
      token.Index = 0;
      token.Count = count;
      queue.Add(token);
    }
    public override void Write(char ch) {
      Write(new char [] { ch }, 0, 1);
    }
    public override Encoding Encoding {
      get {
        lock (textWriters) {
          // Throws when no writer is registered.
          return textWriters [0].Encoding;
        }
      }
    }
  }
}
