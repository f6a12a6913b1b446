using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DawControl;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace DawControl
{
  /// <summary>
  /// Handles the HUI active sensing handshake with the DAW.
  /// (Protocol connection state is updated based on the time of the last active sensing message received.)
  /// </summary>
  internal class HuiConnectionManager : DawControlProtocolConnectionManager, IDisposable
  {
    /// <summary>
    /// Idle means nothing has been heard from the DAW within ActiveSenseTimeout. ReplyOverdue means
    /// our probe got a first answer but no follow-up within SecondReplyTimeout.
    /// </summary>
    public enum ConnectionState
    {
      Idle,
      Connected,
      ReplyOverdue
    }

    // Time without active sensing from the DAW after which the connection is considered lost.
    private const int ActiveSenseTimeout = 8000;

    // How long we wait for a first reply after sending active sensing ourselves.
    private const int FirstReplyWait = 500;

    // How long we wait for a further active sensing message from DAW after receiving the first.
    private const int SecondReplyTimeout = 4000;

    // How often we check for active sensing message expiry.
    private const int CheckInterval = 200;

    private static readonly SeverityTraceSource Trace =
      new SeverityTraceSource("HuiConnectionManager", SourceLevels.Error);

    private static readonly DawControlValue ZeroValue = new IntDawControlValue(0);
    /// <summary>
    /// Both timestamps are milliseconds from CurrentTime. Zero means never, so the first
    /// TimeSinceLastActiveSense is far above ActiveSenseTimeout.
    /// </summary>
    private long lastActiveSenseReceived;
    private long lastActiveSenseSent;

    private ConnectionState state;

    // Stores disposed state 
    private bool disposed;
    private bool shouldProcessHandshakeMessages = true;

    /// <summary>
    /// The heartbeat thread starts here and runs until Disposed is set or the application shuts
    /// down. Being a background thread, it never keeps the process alive.
    /// </summary>
    public HuiConnectionManager(IDawControlInterface controller)
    {
      Controller = controller;
      Thread checkerThread = new Thread(CheckerTask)
        {IsBackground = true, Name = "HUI Heartbeat task"};
      ThreadManager.Add(checkerThread);
      checkerThread.Start();
    }

    /// <summary>
    /// Gets/sets whether handshake messages from the DAW should be processed.
    /// </summary>
    public override bool ShouldProcessHandshakeMessages
    {
      get { return shouldProcessHandshakeMessages; }
      set { shouldProcessHandshakeMessages = value; }
    }

    /// <summary>
    /// Checker task - sends active sensing messages to the DAW and updates the connection state
    /// depending on the active sensing messages received from it.
    /// </summary>
    public void CheckerTask()
    {
      try
      {
        ThreadManager.Add((string) null);

        while (!Disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown)
        {
          if (this.shouldProcessHandshakeMessages)
          {
            // While connected or overdue we keep sending, and only silence longer than
            // ActiveSenseTimeout drops back to Idle.
            if (state != ConnectionState.Idle)
            {
              // No active sensing from DAW for too long: the connection is lost.
              if ((this.TimeSinceLastActiveSense()) > ActiveSenseTimeout)
              {
                SetState(ConnectionState.Idle);
              }
              else if (state == ConnectionState.ReplyOverdue ||
                       state == ConnectionState.Connected)
              {
                this.SendActiveSense();
              }
            }
            // Active sensing from DAW received recently: we are connected.
            else if ((this.TimeSinceLastActiveSense()) < ActiveSenseTimeout)
            {
              this.SendActiveSense();
              SetState(ConnectionState.Connected);
            }
            else
            {
              // In Idle we probe once and wait FirstReplyWait. A reply stamped within that window
              // counts as a first answer.
              this.SendActiveSense();

              this.Sleep(FirstReplyWait);

              if ((this.TimeSinceLastActiveSense()) < FirstReplyWait)
              {
                // This blocks the loop for SecondReplyTimeout, so the state is not re-evaluated
                // during that time.
                Sleep(SecondReplyTimeout);

                if ((this.TimeSinceLastActiveSense()) > SecondReplyTimeout)
                {
                  SetState(ConnectionState.ReplyOverdue);
                }
                else
                {
                  Trace.TraceEvent(TraceEventType.Information, 0,
                    "Active sense message from DAW received after SecondReplyTimeout");
                }
              }
              else
              {
                Trace.TraceEvent(TraceEventType.Information, 0,
                  "Active sense message from DAW took too long!");
              }
            }
          }

          // This pacing also means SendActiveSense, which is throttled to gaps over CheckInterval,
          // often skips a send on the next pass.
          Sleep(CheckInterval);
        }
      }
      catch (Exception e)
      {
        Trace.TraceEvent(TraceEventType.Error, 0,
          "Unhandled exception in CheckerTask: {0}", e);
        // The exception is rethrown only when the process policy wants unhandled exceptions to end
        // the process. Otherwise the heartbeat thread just stops after logging.
        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
      }
      finally
      {
        ThreadManager.ClearDebugName();
      }
    }

    private void Sleep(int milliseconds)
    {
      Thread.Sleep(milliseconds);
    }

    private void SetState(ConnectionState newState)
    {
      state = newState;
    }

    private long TimeSinceLastActiveSense()
    {
      return this.CurrentTime() - lastActiveSenseReceived;
    }

    // Sends HUI active sensing connection maintenance message, at most once per check interval.
    public void SendActiveSense()
    {
      // This throttles sends to one per more than CheckInterval milliseconds. For example, with
      // the last send at 1000 a call at 1150 sends nothing and a call at 1201 sends.
      if ((this.CurrentTime() - lastActiveSenseSent) > CheckInterval)
      {
        lastActiveSenseSent = this.CurrentTime();
        Controller.DawProtocolHandler.SendMessage(0, DawControlMessage.ActiveSensing, ZeroValue);
      }
    }

    public override void ReceivedActiveSense()
    {
      lastActiveSenseReceived = this.CurrentTime();
    }

    /// <summary>
    /// This is monotonic time in milliseconds from the high-resolution timer. A system clock change
    /// does not affect elapsed-time comparisons.
    /// </summary>
    public long CurrentTime()
    {
      return Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
    }

    public bool Disposed
    {
      get { return disposed; }
      set { disposed = value; }
    }

    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Disposing only sets the flag. The checker thread notices it at the top of its next loop,
    /// after any sleep in progress.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        Disposed = true;
      }
    }
  }
}
