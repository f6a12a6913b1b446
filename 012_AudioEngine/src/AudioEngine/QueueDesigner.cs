/*
 * Forwards MIDI data indications from the DSP to per-connector MIDI controllers. The handler drops
 * messages that are not from the active connection. It then reads the connector number and two
 * counts, copies the payload into one shared buffer and passes it to that connector's controller.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using MsgType = PRIRORA.AudioEngineLib.Message.Type;

namespace AudioEngine
{
  internal class QueueDesigner
  {
    private readonly DspConnections _connManager;
    private readonly MidiDataController[] _midiDataControllers;
    private readonly byte[] _dataBuffer;
    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("MidiDataPushHandler");
    /// <summary>
    /// Limits how often the out-of-range connector error is traced when bad messages keep arriving.
    /// </summary>
    private readonly HotThrottler _throttler = new HotThrottler(0.4, 2000u, 0.5);

    public QueueDesigner(DspConnections connManager, MidiDataController[] midiDataControllers)
    {
      _connManager = connManager;
      _midiDataControllers = midiDataControllers;
      _dataBuffer = new byte[256];
      _connManager.OrderConfig((int)MsgType.MicIoMidiIndMsg, HandleMidiDataInformationMessage);
    }

    private void HandleMidiDataInformationMessage(AspectToken rxMessage)
    {
      if (_connManager.MessageSourceIsActiveConnection(rxMessage.OrderConfig))
      {
        var connectorNum = rxMessage.UpdateView();
        int midiByteCount = rxMessage.UpdateView();
        int num = rxMessage.UpdateView();
        if (connectorNum >= _midiDataControllers.Length)
        {
          if (!_throttler.ShouldThrottle())
          {
            TraceSource.TraceEvent(TraceEventType.Error, 0, $"connectorNum out of range: {connectorNum}.");
          }
          return;
        }
        // The same 256-byte buffer is reused for every message, so the next message overwrites
        // what the controller receives.
        rxMessage.SplitIcon(num, _dataBuffer);
        var midiDataController = _midiDataControllers[connectorNum];
        PriroraAssert.Assert(midiDataController != null, "midiDataController != null");
        midiDataController.ReceivedMidiData(midiByteCount, num, _dataBuffer);
      }
    }
  }
}
