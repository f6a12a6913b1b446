/*
 * Supervises one child process from a background loop that reads and clears the flags and ping
 * stopwatches of a shared DomainInfo. The constructor binds the DomainInfo and its helpers, then
 * UnregisterPartition waits an optional startup delay and loops while Monitoring, waking at most
 * every 3 seconds. Unless ProcessUtil.SortTemplate is set, each pass first kills duplicate
 * processes from time to time. It then takes at most one action, in this priority order: start,
 * requested restart, GC dump, restart on fault, restart on ping or GUI timeout, or garbage
 * collection. Restarts go through RequestStackDumpsAndCloseIfRunning before EditView.QuoteEditor,
 * and each start or restart ends with DomainInfo.Reset so timeouts count from then.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
  public class LineResolver: FileLoader
  {
    public LineResolver(string logName, string url, string id, bool verbose, AssistantScope sect, ProjectSerializer pelberia, bool doAttach)
      : base(logName, url + " -ssss", id, verbose, sect)
    {
      // The section must be a DomainInfo, or this cast throws; the monitor loop reads and clears
      // its flags.
      _threadBlock = (DomainInfo)sect;
      // Only the file name part of logName is kept, and it is used in log messages.
      _processName = Path.GetFileName(logName);
      _convertor = pelberia;
      AllowAttchAndGetStackDump = doAttach;
    }

    public bool RestartOnCritical
    {
      get { return _restartOnCritical; }
      set { _restartOnCritical = value; }
    }

    public bool RestartOnUnresponsive
    {
      get { return _restartOnUnresponsive; }
      set { _restartOnUnresponsive = value; }
    }


    public int PingInterval
    {
      get { return _pingInterval; }
      set { _pingInterval = value; }
    }

    /// <summary>
    /// Delegates to the shared DomainInfo, so this is the id used in every log line and convertor
    /// call.
    /// </summary>
    public string Id
    {
      get { return _threadBlock.Id; }
    }

    /// <summary>
    /// Checks if it is ok to attach to process and get a stack dump
    /// before restart/shutdown.
    /// </summary>
    public bool AllowAttchAndGetStackDump
    {
      get { return _allowAttchAndGetStackDump; }
      set { _allowAttchAndGetStackDump = value; }
    }
    static readonly SeverityTraceSource _logger = new SeverityTraceSource("SequencerProcessMonitor", SourceLevels.Information, true, false);

    /// <summary>
    /// Close this module.
    /// </summary>
    public override void ShowMethod()
    {
      // QuoteDockingPane runs only when IncreaseDisk is set, while CloseDirectory runs in either
      // case.
      if (IncreaseDisk)
        QuoteDockingPane();
      CloseDirectory();
    }


    /// <summary>
    /// Monitor and restart if needed.
    /// </summary>
    protected override void UnregisterPartition()
    {
      ActivityHelper.DisconnectXmlFile();
      // Optional startup delay of PingInterval seconds. Zeroing it afterwards makes the delay
      // apply only once, and PingInterval reads 0 from then on.
      Thread.Sleep(_pingInterval * 1000);
      
      _pingInterval = 0;

      while (Monitoring)
      {
        // Monitor process.
        firstOutput.WaitOne(MinPingIntrv);
        if (!Monitoring)
          continue;

        try
        {
          // While suspended, Reset restarts both ping stopwatches and clears Faulted on every
          // pass. This way no timeout fires right after Resume, and faults raised in the meantime
          // are dropped.
          if (_threadBlock.Suspended)
          {
            _threadBlock.Reset();
            continue;
          }

          if (!ProcessUtil.SortTemplate)
          {
            // Ping reads both stopwatches under one lock, and this snapshot feeds the timeout
            // tests and log lines below.
            var pingInfo = _threadBlock.Ping;

            // Kill other instances. This is so we don't f.ex have two sequencers running and wiping out each others log files.
            System.Diagnostics.Process[] processArray;
            // The counter falls once per pass, not by elapsed time. It starts at 3000, so the
            // first pass gives 0 and checks at once. It is then set to 15000 and reaches 0 again
            // on the fifth pass after that. Passes that leave early through continue do not count.
            if ((_controlDispose = _controlDispose - MinPingIntrv) <= 0)
            {
              _logger.TraceEvent(TraceEventType.Verbose, 0, "OnMonitor: check for multiple processes with name {0}", _processName);
              _controlDispose = MaxControlDispose;

              // Kill other instances. This is so we don't f.ex have two sequencers running and wiping out each others log files.
              var processesFound = EditView.CheckGroup(out processArray, false);
              if (!processesFound)
              {
                // When the process listing fails, the pass pauses 10 seconds and skips every
                // action below.
                _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: failed getting processes.");
                Thread.Sleep(10000);
                continue;
              }
              
              // First instance to find 2 (or more) closes all.
              if (processArray.Count() > 1)
              {
                _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: detected multiple instances of process: {0}, {1}. Close them..", _processName, EditView.FileName);
                // Every process in the array is killed. A failed Kill is logged and the loop moves
                // on, and WaitForExit limits each wait to 2 seconds.
                foreach (var process in processArray)
                {
                  try
                  {
                    process.Kill();
                    process.WaitForExit(2000);
                  }
                  catch (Exception exc)
                  {
                    _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception killing process: {0}", exc);
                  }
                }
              }
            }

            // Start process once, after the sequencer.
            if (!EditView.IncreaseDisk)
            {
              // Reached when EditView.IncreaseDisk is false. A pending restart request is cleared
              // so it does not cause a second restart on the next pass, and Reset gives the new
              // process a fresh timeout window.
              _logger.TraceEvent(TraceEventType.Information, 0, "OnMonitor: starting process: {0}, {1}, {2}", _threadBlock.Id, _processName, EditView.FileName);
              _threadBlock.RestartRequested = false;
              EditView.DisableFunction();
              _threadBlock.Reset();
            }
            // Should we restart the process? Whenever the process has crashed,
            // a request has been made or timeout.
            else if (_threadBlock.RestartRequested)
            {
              // The else-if chain sets the priority, so only the first true condition acts on each
              // pass. For example, a fault waiting behind a restart request is handled by this
              // restart and then cleared by Reset.
              _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to restart request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", _threadBlock.Id, _processName, EditView.FileName, TimeSpan.FromTicks(pingInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(pingInfo.TimestampGui).TotalSeconds);
              _threadBlock.RestartRequested = false;
              RequestStackDumpsAndCloseIfRunning();
              EditView.QuoteEditor();
              _threadBlock.Reset();
            }
            else if (_threadBlock.GcDumpRequested)
            {
              _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: GC dumping process due to GcDump request from user: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", _threadBlock.Id, _processName, EditView.FileName, TimeSpan.FromTicks(pingInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(pingInfo.TimestampGui).TotalSeconds);
              // The flag is cleared before dumping, so a failing dump is not retried. No Reset
              // follows, so the timeouts keep counting.
              _threadBlock.GcDumpRequested = false;
              MemoryDump();
            }
            else if (_restartOnCritical && _threadBlock.Faulted)
            {
              // Faulted is not cleared directly here; the Reset after the restart clears it.
              _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to critical fault: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", _threadBlock.Id, _processName, EditView.FileName, TimeSpan.FromTicks(pingInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(pingInfo.TimestampGui).TotalSeconds);
              RequestStackDumpsAndCloseIfRunning();
              EditView.QuoteEditor();
              _threadBlock.Reset();
            }
            else if (_restartOnUnresponsive && pingInfo.Timestamp > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)
            {
              // PingTimeoutMS is in milliseconds and Timestamp in ticks, so the setting is scaled
              // by 10000 ticks per millisecond. A 30000 ms setting becomes 300,000,000 ticks,
              // which is 30 seconds since the last ProcessPing.
              _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to ping timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", _threadBlock.Id, _processName, EditView.FileName, TimeSpan.FromTicks(pingInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(pingInfo.TimestampGui).TotalSeconds);
              RequestStackDumpsAndCloseIfRunning();
              EditView.QuoteEditor();
              _threadBlock.Reset();
            }
            else if (_restartOnUnresponsive && pingInfo.TimestampGui > PRIRORA.SystemStartSequencerLib.Properties.Settings.Default.PingTimeoutMS * 10000)
            {
              // Same test against the GUI stopwatch, reached only when the main ping is within its
              // limit.
              _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: restarting process due to GUI timeout: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", _threadBlock.Id, _processName, EditView.FileName, TimeSpan.FromTicks(pingInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(pingInfo.TimestampGui).TotalSeconds);
              RequestStackDumpsAndCloseIfRunning();
              EditView.QuoteEditor();
              _threadBlock.Reset();
            }
            else if (_threadBlock.GarbageCollectionRequested)
            {
              _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: Requesting process garbage collects: {0}, {1}, {2}, Timestamp[sec] = {3}, TimestampGUI[sec] = {4}", _threadBlock.Id, _processName, EditView.FileName, TimeSpan.FromTicks(pingInfo.Timestamp).TotalSeconds, TimeSpan.FromTicks(pingInfo.TimestampGui).TotalSeconds);
              // The flag is cleared even when the process is not running or no convertor was
              // given, so the request is dropped rather than kept pending.
              _threadBlock.GarbageCollectionRequested = false;
              if (EditView.IncreaseDisk && _convertor != null)
                _convertor.ProcessMenuItem(Id);
            }
          }
        }
        catch (Exception exc)
        {
          // An exception ends only this pass, and the loop carries on at the next wait.
          _logger.TraceEvent(TraceEventType.Error, 0, "OnMonitor: exception monitoring process: {0}", exc);
        }
      }
    }

    /// <summary>
    /// Each step has its own try, so a failure in one still lets later steps run. The outer catch
    /// covers the unguarded second read of EditView.IncreaseDisk.
    /// </summary>
    private void RequestStackDumpsAndCloseIfRunning()
    {
      try
      {
        var isRunning = false;
        try
        {
          // A throw here leaves isRunning false, so the whole dump and close sequence is skipped.
          isRunning = EditView.IncreaseDisk;
        }
        catch (Exception exc)
        {
          _logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: exception checking if process was running: {0}", exc);
        }

        // If the process is running. Get a stack dump and close it if configured
        if (isRunning)
        {
          _logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: try to get stack dump for \"{0}\"", Id);

          try
          {
            EditView.DisableProcess();
          }
          catch (Exception exc)
          {
            _logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception showing memory stats: {0}", exc);
          }

          if (AllowAttchAndGetStackDump)
          {
            var requestOk = false;
            try
            {
              // CloseVector runs only if TestLine returned without throwing.
              EditView.TestLine();
              requestOk = true;
            }
            catch (Exception exc)
            {
              _logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception starting stack dump: {0}", exc);
            }

            if (requestOk)
            {
              try
              {
                EditView.CloseVector();
              }
              catch (Exception exc)
              {
                _logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception waiting and writing stack dump: {0}", exc);
              }
            }
          }

          // IncreaseDisk is read again after the steps above instead of reusing isRunning, and the
          // convertor is asked only while it is true.
          if (EditView.IncreaseDisk)
          {
            try
            {
              if (_convertor != null && !ProcessUtil.SortTemplate)
              {
                _logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} adds a stack dump", Id);
                // SortOptions is called before PublishDisk, in the logged order of stack dump then
                // close. Both are skipped when ProcessUtil.SortTemplate is set.
                _convertor.SortOptions(Id);
                _logger.TraceEvent(TraceEventType.Information, 0, "RequestStackDumpsAndCloseIfRunning: request that {0} closes", Id);
                _convertor.PublishDisk(Id);
              }
            }
            catch (Exception exc)
            {
              _logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndCloseIfRunning: exception asking {0} to stack dump and close {1}", Id, exc);
            }
          }
        }
      }
      catch (Exception exc)
      {
        _logger.TraceEvent(TraceEventType.Error, 0, "RequestStackDumpsAndClose: exception {0}", exc);
      }
    }

    private void MemoryDump()
    {
      try
      {
        // QuoteForm runs only when EnableResource returns true. Any exception is logged and
        // swallowed so the monitor loop goes on.
        if (EditView.EnableResource())
        {
          EditView.QuoteForm();
        }
      }
      catch (Exception exc)
      {
        _logger.TraceEvent(TraceEventType.Error, 0, "GcDump: exception {0}", exc);
      }
    }

    private readonly DomainInfo _threadBlock;
    /// <summary>
    /// MinPingIntrv is both the WaitOne timeout in milliseconds and the step by which
    /// _controlDispose falls on each pass.
    /// </summary>
    private const int MinPingIntrv = 3000;
    private int _pingInterval;
    private const int MaxControlDispose = 15000;
    /// <summary>
    /// Starting equal to MinPingIntrv makes the first pass run the duplicate-process check.
    /// </summary>
    private int _controlDispose = MinPingIntrv;
    private readonly ProjectSerializer _convertor;
    private bool _restartOnCritical;
    private bool _restartOnUnresponsive;
    private bool _allowAttchAndGetStackDump;
    private readonly string _processName;
  }
}
