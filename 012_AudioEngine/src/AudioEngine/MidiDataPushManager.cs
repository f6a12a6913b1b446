/*
 * Takes MIDI data pushed by the DSP and hands it to the matching MidiDataController. The
 * constructor passes message code 84 with HandlePushMessage to SaveEditor. Each message from the
 * active connection gives a connector number, a MIDI bus and a byte length. Out-of-range values
 * are logged through the throttler and the message is dropped; otherwise ProcessSymbol gets the
 * length and the shared buffer, which then goes to the controller.
 */
using System.Diagnostics;

using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class MidiDataPushManager
	{
		private const int midiDataPushMessageCode = 84;
		private const int midiDataBufferLength = 256;

		private static readonly SeverityTraceSource log = new SeverityTraceSource("MidiDataPushHandler");
		private readonly HotThrottler throttler;

		private readonly MidiDataController[] MidiDataControllers;
		private readonly DspConnections connections;
		private readonly byte[] midiDataBuffer;

		public MidiDataPushManager(DspConnections connections, MidiDataController[] instances)
		{
			throttler = new HotThrottler(0.4, 2000, 0.5);
			this.connections = connections;
			MidiDataControllers = instances;
			midiDataBuffer = new byte[midiDataBufferLength];
			this.connections.SaveEditor(midiDataPushMessageCode, HandlePushMessage);
		}

		/// <summary>
		/// Handles a message containing a MIDI periodic response to a device.
		/// </summary>
		/// <param name = "message">The received message.</param>
		private void HandlePushMessage(PluginSettings message)
		{
			if (connections.MessageSourceIsActiveConnection(message.NavigateForm))
			{
				int connectorNum = message.SplitPackage();
				int midiBus = message.SplitPackage();
				int length = message.SplitPackage();

				// range checks
				if (connectorNum < 0 || connectorNum >= MidiDataControllers.Length)
				{
					// The throttler only limits logging; the message is dropped either way.
					if (!throttler.ShouldThrottle())
					{
						log.TraceEvent(TraceEventType.Error, 0, $"connectorNum out of range: {connectorNum}.");
					}
					return;
				}

				if (length < 0 || length > midiDataBuffer.Length)
				{
					if (!throttler.ShouldThrottle())
					{
						log.TraceEvent(TraceEventType.Error, 0, $"length out of range: {length}.");
					}
					return;
				}

				// midiDataBuffer is reused for every message, so only its first length bytes are
				// valid for this call; midiBus is passed on unchecked.
				message.ProcessSymbol(length, midiDataBuffer);

				MidiDataController midiDataController = MidiDataControllers[connectorNum];
				PriroraAssert.Assert(midiDataController != null, "midiDataController != null");

				midiDataController.ReceivedMidiData(midiBus, length, midiDataBuffer);
			}
		}
	}
}
