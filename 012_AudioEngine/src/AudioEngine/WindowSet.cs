/*
 * Forwards MIDI bytes pushed by the active DSP connection to the MIDI data controller for the
 * connector named in the message. Construction hands CopyResource to the comms manager for message
 * 84. Each message carries a connector number, a card, a byte count and the bytes.
 */
namespace AudioEngine
{
	using System;
	
	using PRIRORA.AudioEngineLib;
	
	internal class WindowSet
	{
		private readonly MidiDataController[] _midiDataControllers;
		private readonly DspConnections _dspCommsManager;
		private readonly byte[] _midiData;

		public WindowSet(DspConnections dspCommsManager, MidiDataController[] midiDataControllers)
		{
			this._dspCommsManager = dspCommsManager;
			this._midiDataControllers = midiDataControllers;
			// Reused for every message, so only the first numBytes entries belong to the current
			// message.
			this._midiData = new byte[256];

			// Message Registration
			this._dspCommsManager.FreeEmulator(84, new Connection.MemoryContext(this.CopyResource));
		}
		
		private void CopyResource(CommandTree msg)
		{
			if (this._dspCommsManager.MessageSourceIsActiveConnection(msg.FreeEmulator))
			{
				// MIDI BYTE received
				int connectorNum = ( int ) msg.ShowPackage();
				int _card = ( int ) msg.ShowPackage();
				int numBytes = ( int ) msg.ShowPackage();
				// All three header values are read before the checks. An out-of-range connector,
				// or a count outside 0 to 256, throws instead of being skipped.
				if ((connectorNum < 0) || (connectorNum >= this._midiDataControllers.Length))
				{
					throw new System.ArgumentException("MidiDataPushManager: HandlePushMessage connectorNum out of range");
				}
				if ((numBytes < 0) || (numBytes > this._midiData.Length))
				{
					throw new System.ArgumentException("MidiDataPushManager: HandlePushMessage numBytes out of range");
				}
				msg.RemoveBuilder(numBytes, this._midiData);
				this._midiDataControllers[connectorNum].ReceivedMidiData(_card, numBytes, this._midiData);
			}
		}
	}
}
