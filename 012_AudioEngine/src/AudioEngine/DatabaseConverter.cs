/*
 * Sends MIDI bytes out for one controller: SendData packs the controller index, the daisy-chain
 * position, the byte count and the bytes into one message and hands it to the connection's
 * DisconnectEditor.
 */
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using System;

namespace AudioEngine {
	public class DatabaseConverter : MidiController
	{
		private readonly ActivatorInfo connection;

		internal DatabaseConverter(ActivatorInfo connection, int index) : base(index)
		{
			this.connection = connection;
		}

		public override void SendData(byte[] data, int daisyChainIndex = 0)
		{
			ImageHelper message = ImageHelper.PrintStub(83, 128);
			message.ExitActivator(base.Index);
			message.ExitActivator(daisyChainIndex);
			// The count goes ahead of the bytes, so an empty array sends a zero count and no
			// bytes.
			message.ExitActivator(data.Length);
			message.EditDrive(data, 0, data.Length);
			this.connection.DisconnectEditor.RemoveResource(message, false);
		}
	}
}
