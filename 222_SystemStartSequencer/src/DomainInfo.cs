using System;
using System.Diagnostics;

namespace SystemStartSequencer
{
  public class DomainInfo : AssistantScope
  {
    public DomainInfo(string id)
    {
      // Both stopwatches start here, so a program that never pings times out counting from when
      // this object was created.
      _threadSinceLastPing = Stopwatch.StartNew();
      _threadSinceLastPingGui = Stopwatch.StartNew();
      Id = id;
      Suspended = false;
      Faulted = false;
      PercentStarted = 0;
      // Every new instance starts with the same shared static value; it is not taken from the
      // program itself.
      ProcessBitness = GroupInvoker.previousCaption;
    }

    public string Id
    {
      get { return _id; }
      private set { _id = value; }
    }

    public bool Suspended
    {
      get { return _suspended; }
      set { _suspended = value; }
    }

    public bool Faulted
    {
      get { return _faulted; }
      set { _faulted = value; }
    }

    public int PercentStarted
    {
      get { return _percentStarted; }
      set { _percentStarted = value; }
    }

    public bool IncludeInProgress
    {
      get { return _includeInProgress; }
      set { _includeInProgress = value; }
    }

    public GroupInvoker ProcessBitness
    {
      get { return _ProcessBitness; }
      set { _ProcessBitness = value; }
    }

    public bool Restarted
    {
      get { return _restarted; }
      set { _restarted = value; }
    }

    public bool RestartRequested
    {
      get { return _restartRequested; }
      set { _restartRequested = value; }
    }

    public bool GarbageCollectionRequested
    {
      get { return _garbageCollectionRequested; }
      set { _garbageCollectionRequested = value; }
    }

    public bool GcDumpRequested
    {
      get { return _gcDumpRequested; }
      set { _gcDumpRequested = value; }
    }

    public int PercentClosed
    {
      get { return _PercentClosed; }
      set { _PercentClosed = value; }
    }

    public string LocalInformationEndpoint
    {
      get { return _LocalInformationEndpoint; }
      set { _LocalInformationEndpoint = value; }
    }

    public void Dump()
    {
      Console.WriteLine("Id {0}", Id);
      Console.WriteLine("    Suspended {0}", Suspended);
      Console.WriteLine("    Faulted {0}", Faulted);
      Console.WriteLine("    Stopwatch {0}ms", _threadSinceLastPing.ElapsedMilliseconds);
      Console.WriteLine("    Stopwatch GUI {0}ms", _threadSinceLastPingGui.ElapsedMilliseconds);
      Console.WriteLine("    Percent Started {0}", PercentStarted);
      Console.WriteLine("    Include In Progress {0}", IncludeInProgress);
      Console.WriteLine("    Process Bitness {0}", ProcessBitness);
      Console.WriteLine("    Restarted {0}", Restarted);
      Console.WriteLine("    Restart Requested {0}", RestartRequested);
      Console.WriteLine("    Garbage Collection Requested {0}", GarbageCollectionRequested);
      Console.WriteLine("    GC Dump Requested {0}", GcDumpRequested);
      Console.WriteLine("    Percent Closed {0}", PercentClosed);
      Console.WriteLine("    Local Information Endpoint {0}", LocalInformationEndpoint);
    }

    // Because the instances of this class are shared among threads, this must be "atomic".
    // Doing this by getting all the values inside the lock(), which makes every field
    // protected too.
    public EmulatorResolver Ping
    {
      get
      {
        EmulatorResolver res = default(EmulatorResolver);
        lock (this)
        {
          res.Timestamp = _threadSinceLastPing.Elapsed.Ticks;
          res.TimestampGui = _threadSinceLastPingGui.Elapsed.Ticks;
        }
        return res;
      }
    }

    // Because the instances of this class are shared among threads, this must be "atomic".
    // Doing this by getting all the values inside the lock(), which makes every field
    // protected too.
    public void ProcessPing()
    {
      lock (this)
      {
        _threadSinceLastPing.Restart();
      }
    }

    public void ProcessPingGui()
    {
      lock (this)
      {
        _threadSinceLastPingGui.Restart();
      }
    }
    /// <summary>
    /// Both stopwatches start counting again from zero and the fault flag is cleared. The monitor
    /// calls this after every start or restart, so stale ping times or an old fault cannot trigger
    /// a second restart at once.
    /// </summary>
    public void Reset()
    {
      ProcessPing();
      ProcessPingGui();
      Faulted = false;
    }

    // Been suspended.
    public void Suspend()
    {
      // Because the instances of this class are shared among threads, this must be "atomic".
      // Doing this by getting all the values inside the lock(), which makes every field
      // protected too.
      lock (this)
      {
        Suspended = true;
        _threadSinceLastPing.Reset();
        _threadSinceLastPingGui.Reset();
      }
    }
    /// <summary>
    /// The stopwatches are not started here. The monitor calls Reset on every pass while Suspended
    /// is true, which restarts them.
    /// </summary>
    public void Resume()
    {
      Suspended = false;
    }

    private readonly Stopwatch _threadSinceLastPing;
    private readonly Stopwatch _threadSinceLastPingGui;
    private string _id;
    private bool _suspended;
    private bool _faulted;
    private int _percentStarted;
    private bool _includeInProgress;
    private GroupInvoker _ProcessBitness;
    private bool _restarted;
    private bool _restartRequested;
    private bool _garbageCollectionRequested;
    private bool _gcDumpRequested;
    private int _PercentClosed;
    private string _LocalInformationEndpoint;
  }
}
