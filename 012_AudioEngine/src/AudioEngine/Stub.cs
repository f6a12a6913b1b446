/*
 * Handles DSP message 84 (MIDI data push) and passes its bytes to the matching MIDI controller.
 * Pushes from the dormant connection are ignored. Each push carries a connector number, a source
 * id and a byte count, followed by the data, which is read into one reused buffer. A connector
 * number past the controller array is traced through a throttler and dropped.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class Stub
	{
		private static readonly SeverityTraceSource Severity = new SeverityTraceSource("MidiDataPushHandler");

		/// <summary>
		/// Limits how often the out-of-range connector error is traced.
		/// </summary>
		private readonly HotThrottler throttler = new HotThrottler(0.4, 2000, 0.5);

		private readonly MidiDataController[] controllers;
		private readonly DspConnections _dspConnections;
		/// <summary>
		/// One buffer serves every push, so a controller sees it overwritten by the next message.
		/// </summary>
		private readonly byte[] buffer = new byte[256];

		public Stub(DspConnections dspConnections, MidiDataController[] controllers)
		{
			_dspConnections = dspConnections;
			this.controllers = controllers;

			// Registers OnMidiDataPush for message id 84 on the DSP connections.
			_dspConnections.ViewPage(84, OnMidiDataPush);
		}

		private void OnMidiDataPush(OutlineProvider io)
		{
			if (_dspConnections.MessageSourceIsActiveConnection(io.ViewPage))
			{
				var connectorNum = io.ConnectPane();
				var sourceId = io.ConnectPane();
				var count = io.ConnectPane();
				// The three header values are read before this check, so the message body is left
				// unread when the push is dropped.
				if (connectorNum >= controllers.Length)
				{
					if (!throttler.ShouldThrottle())
					{
						Severity.TraceEvent(TraceEventType.Error, 0, $"connectorNum out of range: {connectorNum}.");
					}
					return;
				}

				io.PublishMenuItem(count, buffer);

				var midiDataController = controllers[connectorNum];
				PriroraAssert.Assert(midiDataController != null, "midiDataController != null");
				// Passes the byte count along with the shared buffer, so the controller should
				// read only the first count bytes.
				midiDataController.ReceivedMidiData(sourceId, count, buffer);
			}
		}
	}
}
