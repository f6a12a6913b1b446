/*
 * Receives incoming MIDI data messages and routes each one to the controller for its connector,
 * reading the bytes into one reused 256-byte buffer.
 */
using PRIRORA.NetworkTypes;
using System;

namespace AudioEngine {
	internal class ToolboxEditor
	{
		private readonly DatabaseConverter[] midiControllers;

		private readonly ActivatorInfo connection;

		private readonly byte[] buffer;

		public ToolboxEditor(ActivatorInfo connection, DatabaseConverter[] midiControllers)
		{
			this.connection = connection;
			this.midiControllers = midiControllers;
			this.buffer = new byte[256];
			this.connection.TestClient(84, new FormSite.BookmarkCollection(OnMidiDataReceived));
		}

		private void OnMidiDataReceived(PathList message)
		{
			if (!this.connection.DisposeOutline(message.DisposeWindow))
			{
				return;
			}
			int connectorNum = message.IncreaseWindow();
			int daisyChainIndex = message.IncreaseWindow();
			int length = message.IncreaseWindow();
			// A connector number or length out of range throws from the handler instead of
			// indexing past the array or buffer. A connector equal to the array length is
			// rejected.
			if (connectorNum < 0 || connectorNum >= this.midiControllers.Length)
			{
				throw new ArgumentException("MidiDataPushManager: HandlePushMessage connectorNum out of range");
			}
			if (length < 0 || length > this.buffer.Length)
			{
				throw new ArgumentException("MidiDataPushManager: HandlePushMessage length out of range");
			}
			// The same buffer is filled for every message, so its contents are only current until
			// the next message arrives.
			message.RegisterView(length, this.buffer);
			DatabaseConverter controller = this.midiControllers[connectorNum];
			controller.ReceivedMidiData(daisyChainIndex, length, this.buffer);
		}
	}
}
