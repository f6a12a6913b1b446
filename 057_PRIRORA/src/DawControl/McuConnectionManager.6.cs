/*
 * Drives the MCU connection challenge handshake. Incoming SysEx connection messages are recorded
 * under a lock, and a thread-pool timer callback later inspects the most recent one. While
 * processing is on and not authenticated, the callback sends a connection query on each tick. A
 * connection reply that arrives within the reply timeout and carries the expected challenge
 * response marks the link authenticated and stops the timer. Switching processing on or off clears
 * authentication, re-arms the timer and raises ProcessingStateChanged.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DawControl;
using PRIRORA.MidiUtilsLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace DawControl
{
  /// <summary>
  /// Handles MCU protocol connection messages and the connection challenge handshake with the DAW.
  /// </summary>
  internal class McuConnectionManager :
    DawControlProtocolConnectionManager, IDisposable
  {
    public enum ProcessingState
    {
      Off,
      On
    }

    // How often we send a connection challenge while not authenticated.
    private const int QueryInterval = 1000;

    // How long time we wait for DAW to send connection reply message until giving up.
    private const int ReplyTimeout = 300;

    private static readonly SeverityTraceSource Trace =
      new SeverityTraceSource("McuConnectionManager", SourceLevels.Information);

    // Timer that periodically checks for DAW replies
    private readonly Timer checkTimer;
    /// <summary>
    /// Guards the fields shared by the timer callback, which runs on a thread-pool thread, and
    /// ReceivedSysExConnectionMessage, which runs on the caller's thread; the nested locks taken by
    /// the property accessors are reentrant.
    /// </summary>
    private readonly object syncRoot = new object();
    /// <summary>
    /// EnvironmentEx.TickCount64 milliseconds at the last send, used as the start of the reply
    /// window.
    /// </summary>
    private ulong lastMessageSentTime;

    private ProcessingState processingState;
    private ulong lastMessageReceivedTime;
    /// <summary>
    /// Holds only the latest connection message's payload; a newer message overwrites an older one
    /// the callback has not yet seen.
    /// </summary>
    private byte[] lastPayload;
    /// <summary>
    /// Starts at 255, the same value as McuUtil.NoMessageType, so the first tick sees nothing
    /// pending and sends a challenge.
    /// </summary>
    private byte lastMessageType = 255;
    private bool authenticated;

    // Stores disposed state 
    private bool disposed;

    /// <summary>
    /// The timer is created dormant, with Timeout.Infinite for both periods. UpdateTimer
    /// arms it once processing is switched on or a connection message arrives.
    /// </summary>
    public McuConnectionManager(IDawControlInterface controller)
    {
      Controller = controller;
      checkTimer = new Timer(CheckForDawReplies, null, Timeout.Infinite, Timeout.Infinite);
    }

    // Raised when the processing state has changed
    public event EventHandler ProcessingStateChanged;

    #region IDawControlProtocolConnectionManager implementation

    /// <summary>
    /// Gets/sets whether handshake messages from the DAW should be processed.
    /// </summary>
    public override bool ShouldProcessHandshakeMessages
    {
      get
      {
        lock (syncRoot)
        {
          return processingState != ProcessingState.Off;
        }
      }
      set { SetProcessingState(value ? ProcessingState.On : ProcessingState.Off); }
    }

    public bool IsAuthenticated
    {
      get
      {
        lock (syncRoot)
        {
          return authenticated;
        }
      }

      private set
      {
        lock (syncRoot)
        {
          authenticated = value;
        }
      }
    }

    public override void ReceivedSysExConnectionMessage(byte[] data)
    {
      lock (syncRoot)
      {
        if (ShouldProcessHandshakeMessages)
        {
          // A message of 4 bytes or fewer yields NoMessageType, which is not a connection type, so
          // it only logs the warning below.
          byte header = McuUtil.GetMessageType(data);

          if (McuUtil.IsConnectionMessageType(header))
          {
            lastMessageType = header;
            lastPayload = McuUtil.GetPayload(data);
            lastMessageReceivedTime = EnvironmentEx.TickCount64;
            UpdateTimer();
          }
          else
          {
            Trace.TraceEvent(TraceEventType.Warning, 0,
              string.Format("Bad sysEx message type {0} received.", header));
          }
        }
      }
    }

    #endregion

    private void CheckForDawReplies(object state)
    {
      try
      {
        MidiHandler hostHandler = Controller.DawProtocolHandler.MidiHandler;
        // A missing MIDI handler makes the tick return without touching any state, so a later tick
        // tries again.
        if (Disposed || LifetimeManagement.ApplicationHasBegunShuttingDown || hostHandler == null)
        {
          return;
        }

        int midiPort = hostHandler.MidiPort.Index;
        ThreadManager.AddAndSetDebugName(string.Format("MCU Connection Manager thread port {0}", midiPort));

        lock (syncRoot)
        {
          if (
            McuUtil.IsConnectionMessageType(lastMessageType)
            )
          {
            if (lastMessageType == McuUtil.TypeDeviceQuery)
            {
              Trace.TraceEvent(TraceEventType.Information, 0,
                "CheckForDawReplies got device query from DAW - sending connection challenge message.");
              // A device query restarts authentication, and the query sent here also moves
              // lastMessageSentTime forward, so only a reply after it can pass the timing check.
              IsAuthenticated = false;
              SendConnectionMessage(DawControlMessage.ConnectionQuery);
            }

            if (IsAuthenticated == false)
            {
              // The reply must arrive less than ReplyTimeout (300 ms) after the last send; both
              // times are unsigned, so a reply stamped before that send wraps to a huge difference
              // and fails the check.
              if (lastMessageType == McuUtil.TypeConnectionReply &&
                  lastMessageReceivedTime - lastMessageSentTime < ReplyTimeout)
              {
                // Check that we got our challenge back correctly
                if (IsChallengeResponseValid())
                {
                  IsAuthenticated = true;
                  Trace.TraceEvent(TraceEventType.Information, 0,
                    "CheckForDawReplies got authenticated reply from DAW.");
                  SendConnectionMessage(DawControlMessage.QueryResponseOk);
                  // Stops the timer until ReceivedSysExConnectionMessage or SetProcessingState
                  // arms it again.
                  checkTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                else
                {
                  Trace.TraceEvent(TraceEventType.Warning, 0,
                    "CheckForDawReplies got bad reply from DAW.");
                  SendConnectionMessage(DawControlMessage.QueryResponseError);
                }
              }
            }

            // Marks the message consumed, so a go-offline message or an already handled reply is
            // not acted on again next tick.
            lastMessageType = McuUtil.NoMessageType;
          }
          else
          {
            Trace.TraceEvent(TraceEventType.Verbose, 0,
              "CheckForDawReplies sending connection challenge message.");
            SendConnectionMessage(DawControlMessage.ConnectionQuery);
          }
        }
      }
      catch (Exception e)
      {
        Trace.TraceEvent(TraceEventType.Error, 0,
          "Unhandled exception in CheckForDawReplies: {0}", e);
        // Otherwise the exception is logged and swallowed, and later ticks still run.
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

    private bool IsChallengeResponseValid()
    {
      // Connection reply payload: serial number followed by the response to our challenge.
      byte[] expected = McuUtil.ComputeChallengeResponse(McuUtil.GetChallenge().ToArray());
      // CreateSerialNumber yields 7 bytes and the response is 4, so the payload needs at least 11
      // bytes and its bytes 7 to 10 are compared.
      int offset = McuUtil.CreateSerialNumber(0).Count;

      if (lastPayload == null || lastPayload.Length < offset + expected.Length)
      {
        return false;
      }

      for (int i = 0; i < expected.Length; i++)
      {
        if (lastPayload[offset + i] != expected[i])
        {
          return false;
        }
      }

      return true;
    }

    private void SendConnectionMessage(DawControlMessage message)
    {
      lastMessageSentTime = EnvironmentEx.TickCount64;
      Controller.DawProtocolHandler.SendMessage(0, message, null);
    }

    /// <summary>
    /// Set mode for this handler. This will determine what handshakes occur.
    /// </summary>
    /// <param name="newState"></param>
    private void SetProcessingState(ProcessingState newState)
    {
      lock (syncRoot)
      {
        if (processingState != newState)
        {
          processingState = newState;
          // Any change of mode drops authentication, so turning processing back on restarts the
          // handshake.
          authenticated = false;
          UpdateTimer();

          // The event is raised while syncRoot is still held, on the thread that set the property.
          OnProcessingStateChanged();
        }
      }
    }

    private void UpdateTimer()
    {
      int timeout;
      int repeat;
      if (processingState == ProcessingState.Off)
      {
        timeout = Timeout.Infinite;
        repeat = Timeout.Infinite;
      }
      else
      {
        timeout = IsAuthenticated ? Timeout.Infinite : QueryInterval;
        repeat = 0;
      }

      // Timer.Change takes the due time first, so an enabled, unauthenticated manager runs the
      // callback at once and then every QueryInterval (1000 ms). Once authenticated, the callback
      // runs once at once with no repeat, and Off stops the timer.
      checkTimer.Change(repeat, timeout);
    }

    private void OnProcessingStateChanged()
    {
      Trace.TraceEvent(TraceEventType.Information, 0, string.Format("Processing State changed to {0}", processingState));
      if (ProcessingStateChanged != null)
      {
        ProcessingStateChanged(this, EventArgs.Empty);
      }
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

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The callback also checks Disposed, which covers a tick that is already running when the
        // timer is disposed.
        checkTimer.Dispose();
        Disposed = true;
      }
    }
  }
}
