/*
 * Receives MIDI data messages registered under 84, ignores those not from the active connection,
 * and hands each payload to the MidiDataController chosen by its connector number. Messages with
 * an out-of-range connector number or length are dropped, and their error logs are rate-limited
 * through one shared throttler.
 */
using System.Diagnostics;

using AudioEngineLib;

using PRIRORA.IODevice.Memory;

using Options;
using Options.Dsp;

using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
  class MemoryCollection
  {
    private readonly HotThrottler throttler;

    private readonly MidiDataController[] controllers;

    private readonly DspConnections connections;

    /// <summary>
    /// One 256-byte buffer is reused for every message, so each delivery overwrites what the
    /// previous controller was given.
    /// </summary>
    private readonly byte[] buffer;

    public MemoryCollection(DspConnections connections, MidiDataController[] controllers)
    {
      this.throttler = new HotThrottler(0.4, 2000, 0.5);

      this.connections = connections;
      this.controllers = controllers;
      buffer = new byte[256];
      this.connections.EnableDeployment(84, OnMidiData);
    }

    static readonly SeverityTraceSource Log = new SeverityTraceSource("MidiDataPushHandler");

    private void OnMidiData(PageCollection message)
    {
      if (connections.MessageSourceIsActiveConnection(message.EnableDeployment))
      {
        // All three values are read in this order before any check is made.
        var connectorNum = message.ViewForm();
        var source = message.ViewForm();
        var length = message.ViewForm();
        if (connectorNum < 0 || connectorNum >= controllers.Length)
        {
          if (!throttler.ShouldThrottle())
          {
            Log.TraceEvent(TraceEventType.Error, 0, string.Format("connectorNum out of range: {0}.", connectorNum));
          }

          return;
        }

        // Lengths 0 to 256 inclusive fit the buffer; 257 or any negative value is rejected before
        // the copy.
        if (length < 0 || length > buffer.Length)
        {
          if (!throttler.ShouldThrottle())
          {
            Log.TraceEvent(TraceEventType.Error, 0, string.Format("length out of range: {0}.", length));
          }

          return;
        }

        message.RegisterEmulator(length, buffer);

        var midiDataController = controllers[connectorNum];
        PriroraAssert.Assert(midiDataController != null, "midiDataController != null");
        midiDataController.ReceivedMidiData(source, length, buffer);
      }
    }
  }
}
