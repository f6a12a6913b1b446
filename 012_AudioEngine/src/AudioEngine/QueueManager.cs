/*
 * Handles pushed MIDI messages and ignores any that do not come from the active connection. For
 * each accepted message it reads connector, port and size, and rejects out-of-range values with
 * throttled error logs. It then copies the payload into one 256-byte buffer and hands it to the
 * controller at that connector index. Each message overwrites the same buffer.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	/// <summary>
	/// This class handles push midi data messages.
	/// </summary>
	class QueueManager
	{
		/// <summary>
		/// Both range checks share this throttler, so their logs are limited together.
		/// </summary>
		private readonly HotThrottler errorThrottler = new HotThrottler(0.4, 2 * 1000, 0.5);

		private readonly MidiDataController[] midiControllers;
		private readonly DspConnections dspConnections;
		private readonly byte[] midiBuffer = new byte[256];

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MidiDataPushHandler");

		public QueueManager(DspConnections connections, MidiDataController[] controllers)
		{
			// Copy controller array reference
			this.dspConnections = connections;
			this.midiControllers = controllers;

			// Register for push midi data messages.
			this.dspConnections.RegisterNetwork((ushort) RequestCode.PUSH_MIDI, OnPushMidiData);
		}

		private void OnPushMidiData(QueueLoader message)
		{
			if (dspConnections.MessageSourceIsActiveConnection(message.RegisterNetwork))
			{
				int connectorNum = message.ResolveDatabase();
				int port = message.ResolveDatabase();
				int size = message.ResolveDatabase();

				// On rejection the message is dropped and its payload is left unread.
				if (connectorNum < 0 || connectorNum >= midiControllers.Length)
				{
					if (!errorThrottler.ShouldThrottle())
					{
						trace.TraceEvent(System.Diagnostics.TraceEventType.Error,0, string.Format("connectorNum out of range: {0}.", connectorNum));
					}
					return;
				}

				// Sizes from 0 to 256 inclusive are accepted. For example, 300 is rejected.
				if (size < 0 || size > midiBuffer.Length)
				{
					if (!errorThrottler.ShouldThrottle())
					{
						trace.TraceEvent(System.Diagnostics.TraceEventType.Error,0, string.Format("midi data size out of range: {0}.", size));
					}
					return;
				}

				// copy data from message to midi data buffer
				message.ToggleCommand(size, midiBuffer);

				midiControllers[connectorNum].ReceivedMidiData(port, size, midiBuffer);
			}
		}
	}
}
