/*
 * Relays sync card traffic for one surface. Outgoing MIDI, GPI output, frame rate and timecode
 * source requests go to the shared service manager, tagged with this surface's id. Incoming data
 * is pushed in through the Raise methods and republished as events. Each send and each arrival is
 * stored in a "last" field, so Show can print a snapshot and ResendValues can replay the stored
 * timecode source, frame rate and GPI outputs. MIDI, GPI and detection events are raised directly
 * on the caller's thread, while timecode arrivals are enqueued and reach subscribers through
 * TimecodeDataArrivedAction, the callback given to the queue.
 */
using System;

namespace PRIRORA.SyncCardServer
{
  #region SyncCardSubscriberHandler

  public class SyncCardSubscriberHandler : SyncCardInterface.ISyncCard
  {
    private static readonly PRIRORA.Severity.SeverityTraceSource s_severityTraceSource =
      new PRIRORA.Severity.SeverityTraceSource("SyncCardSubscriberHandler");

    private readonly NetworkTypes.SurfaceId _surfaceId;
    private readonly SyncCardServiceManager _syncCardServiceManager;

    /// <summary>
    /// The "last" fields are written by each send or raise and read only by Show and
    /// ResendValuesWorker. Null means nothing has been sent or received yet.
    /// </summary>
    private SyncCardInterface.RawMidiDataEventArgs _lastRawMidiDataReceived;
    private NetworkTypes.MidiLib.MidiMessage _lastMidiMessageSent;
    private SyncCardInterface.GpiInputDataEventArgs _lastGpiInputDataReceived;
    private NetworkTypes.GpioLib.GpioCollection _lastGpiOutputSent;

    /// <summary>
    /// These are nullable so that a value that was never sent is kept apart from the enum's default
    /// value. ResendValuesWorker skips a value while it is still null.
    /// </summary>
    private NetworkTypes.TimecodeLib.eFrameRate? _lastFrameRateSent;
    private NetworkTypes.TimecodeLib.TimecodeSourceNames? _lastTimecodeSourceSent;
    private SyncCardInterface.TimecodeDataEventArgs _lastTimecodeDataReceived;

    private readonly UtilsLib.PcDataQueue<SyncCardInterface.TimecodeDataEventArgs> _pcTimecodeQueue;

    public SyncCardSubscriberHandler(NetworkTypes.SurfaceId surfaceId, SyncCardServiceManager seviceManager)
    {
      _surfaceId = surfaceId;
      _syncCardServiceManager = seviceManager;

      _pcTimecodeQueue =
        new UtilsLib.PcDataQueue<SyncCardInterface.TimecodeDataEventArgs>(
          $"Timecode Queue For {surfaceId}",
          s_severityTraceSource, TimecodeDataArrivedAction, System.Threading.ThreadPriority.Normal);
      _pcTimecodeQueue.SetMaxDepth(300); // Better too big than too small
    }

    /// <summary>
    /// Only RaiseSyncCardDetected sets this, and nothing in this class sets it back to false.
    /// </summary>
    public bool SyncCardIsDetected { get; private set; }

    /// <summary>
    ///   Event is RAISED when MIDI data is received from the carddtype device.  SUBSCRIBERS want to watch for
    ///   and respond to this event.
    /// </summary>
    public event EventHandler<SyncCardInterface.RawMidiDataEventArgs> RawMidiDataArrived;

    /// <summary>
    ///   Event is RAISED when GPI input data is received from the carddtype device.  SUBSCRIBERS want to watch for
    ///   and respond to this event.
    /// </summary>
    public event EventHandler<SyncCardInterface.GpiInputDataEventArgs> GpiInputDataArrived;

    /// <summary>
    ///   Event is RAISED when Timecode data is received from the carddtype device.  SUBSCRIBERS want to watch for
    ///   and respond to this event.
    /// </summary>
    public event EventHandler<SyncCardInterface.TimecodeDataEventArgs> TimecodeDataArrived;

    /// <summary>
    ///   Event is RAISED when the monitored carddtype device is detected.  SUBSCRIBERS want to watch for and
    ///   respond to this event.
    /// </summary>
    public event EventHandler SyncCardDetected;

    public bool SendMidiMessage(NetworkTypes.MidiLib.MidiMessage midiMessage)
    {
      // The message is stored before it is forwarded, even if the manager then returns false. Show
      // therefore reports the last attempt, not a confirmed delivery.
      _lastMidiMessageSent = midiMessage;
      return _syncCardServiceManager.SendMidiMessage(_surfaceId, midiMessage);
    }

    public bool SendGpiOutputStates(NetworkTypes.GpioLib.GpioCollection gpiOuputStates)
    {
      // The states are stored even when sending fails, so a later ResendValues call tries them
      // again.
      _lastGpiOutputSent = gpiOuputStates;
      return _syncCardServiceManager.SendGpiOutputStates(_surfaceId, gpiOuputStates);
    }

    public bool SendFrameRate(NetworkTypes.TimecodeLib.eFrameRate requestedFrameRate)
    {
      _lastFrameRateSent = requestedFrameRate;
      return _syncCardServiceManager.SendFrameRate(_surfaceId, requestedFrameRate);
    }

    public bool SendTimecodeSource(NetworkTypes.TimecodeLib.TimecodeSourceNames timecodeSource)
    {
      // A source that fails this check is logged and is never stored. It cannot replace the last
      // good source or be replayed by ResendValues.
      if (NetworkTypes.TimecodeLib.TimecodeSourceNamesHelper.ValidSourceToSet(timecodeSource,
            SyncCardInterface.SyncCardConstants.SupportedSourceNames) == false)
      {
        s_severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
          $"SendTimecodeSource: Invalid source to set [{timecodeSource}]");
        return false;
      }

      _lastTimecodeSourceSent = timecodeSource;
      return _syncCardServiceManager.SendTimecodeSource(_surfaceId, timecodeSource);
    }

    /// <summary>
    ///   RAISE the event to signal that MIDI data was received from the CARD device.
    /// </summary>
    /// <param name="rawMidiDataEventArgs"></param>
    public void RaiseRawMidiDataArrived(SyncCardInterface.RawMidiDataEventArgs rawMidiDataEventArgs)
    {
      s_severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
        "RaiseRawMidiDataArrived: Got raw MIDI data: {0}", rawMidiDataEventArgs);
      _lastRawMidiDataReceived = rawMidiDataEventArgs;
      RawMidiDataArrived?.Invoke(this, rawMidiDataEventArgs);
    }

    public void RaiseGpiInputDataArrived(SyncCardInterface.GpiInputDataEventArgs gpiInputDataEventArgs)
    {
      _lastGpiInputDataReceived = gpiInputDataEventArgs;
      GpiInputDataArrived?.Invoke(this, gpiInputDataEventArgs);
    }

    public void RaiseTimecodeDataArrived(SyncCardInterface.TimecodeDataEventArgs timecodeDataEventArgs)
    {
      // The value is stored before it is enqueued, so Show can report an arrival that subscribers
      // may not have been given yet.
      _lastTimecodeDataReceived = timecodeDataEventArgs;
      // By putting it onto a queue, we decouple the clients from the incoming timecode data.
      _pcTimecodeQueue.Enqueue(timecodeDataEventArgs);
    }

    public void RaiseSyncCardDetected()
    {
      SyncCardIsDetected = true;
      SyncCardDetected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The queue calls this for each item it takes, passing the timecode arguments that were
    /// enqueued. The parameter name does not match what it holds.
    /// </summary>
    private void TimecodeDataArrivedAction(SyncCardInterface.TimecodeDataEventArgs nameToken)
    {
      TimecodeDataArrived?.Invoke(this, nameToken);
    }

    public void Show(string preamble)
    {
      Console.WriteLine($"{preamble}Surface ID: {_surfaceId}");
      // Each line falls back to a placeholder text while its field is still null.
      Console.WriteLine($"{preamble}Last MIDI data received: {_lastRawMidiDataReceived?.ToString() ?? "Nothing received"}");
      Console.WriteLine($"{preamble}Last MIDI message sent: {_lastMidiMessageSent?.ToString() ?? "Nothing sent"}");
      Console.WriteLine($"{preamble}Last GPI Input data received: {_lastGpiInputDataReceived?.ToString() ?? "Nothing received"}");
      Console.WriteLine($"{preamble}Last GPI Outputs states sent: {_lastGpiOutputSent?.ToString() ?? "Nothing sent"}");
      Console.WriteLine($"{preamble}Last frame rate sent: {_lastFrameRateSent?.ToString() ?? "Nothing sent"}");
      Console.WriteLine($"{preamble}Last timecode source sent: {_lastTimecodeSourceSent?.ToString() ?? "Nothing sent"}");
      Console.WriteLine($"{preamble}Lase timecode data received: {_lastTimecodeDataReceived?.ToString() ?? "Nothing received"}");
    }

    public void ResendValues()
    {
      // The resends run on a thread-pool thread, so the caller does not wait for three round trips
      // through the manager. Any exception is handled inside the worker.
      System.Threading.ThreadPool.QueueUserWorkItem(_ => { ResendValuesWorker(); });
    }

    private void ResendValuesWorker()
    {
      try
      {
        // The debug name set here is cleared in the finally block, so the pooled thread does not
        // keep it for later work items.
        UtilsLib.ThreadManager.AddAndSetDebugName("SyncCardSubscriberHandler.ResendValues");

        s_severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
          $"ResendValues: Begins on thread {System.Threading.Thread.CurrentThread.ManagedThreadId}");

        // The order is timecode source, then frame rate, then GPI outputs. Each resend goes
        // through the public Send method, which stores the same value again and, for the source,
        // checks it again. A failure is only logged, and the next step still runs.
        if (_lastTimecodeSourceSent != null
            && SendTimecodeSource((NetworkTypes.TimecodeLib.TimecodeSourceNames) _lastTimecodeSourceSent) == false)
        {
          s_severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
            "ResendValues: Failed to resend timecode source " + (_lastTimecodeSourceSent?.ToString() ?? "No value!"));
        }

        // The cast unwraps the stored nullable value, which the null check just before has
        // confirmed is present.
        if (_lastFrameRateSent != null
            && SendFrameRate((NetworkTypes.TimecodeLib.eFrameRate) _lastFrameRateSent) == false)
        {
          s_severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
            "ResendValues: Failed to resend frame rate " + (_lastFrameRateSent?.ToString() ?? "No value!"));
        }

        if (_lastGpiOutputSent != null && SendGpiOutputStates(_lastGpiOutputSent) == false)
        {
          s_severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
            "ResendValues: Failed to resend GPI Output states " +
            (_lastGpiOutputSent?.ToString() ?? "No output states!"));
        }

        s_severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
          $"ResendValues: Ends on thread {System.Threading.Thread.CurrentThread.ManagedThreadId}.");

      }
      catch (Exception e)
      {
        s_severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"ResendValues: Failed with {e}");
        // After logging, the exception is rethrown only when this flag says unhandled exceptions
        // should end the process. In .NET, an exception left unhandled on a thread-pool thread
        // ends the process. Otherwise the error stays logged and is swallowed.
        if (UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
        {
          throw;
        }
      }
      finally
      {
        UtilsLib.ThreadManager.ClearDebugName();
      }
    }
  }

  #endregion
}
