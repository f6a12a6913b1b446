namespace AudioEngine
{
	using System;

	using global::PRIRORA.AudioEngineLib;
	using global::PRIRORA.AudioEngineLib.Connection;
	using global::PRIRORA.IODevice.Memory;

	internal sealed class AssemblyTable : MemoryController
	{
		/// <summary>
		/// Memory ID passed to the base controller; the layout below sends it first.
		/// </summary>
		public const int parentUri = 2;
		private readonly DspConnections connections;
		internal AssemblyTable(DspConnections connections, int index) : base(index, AssemblyTable.parentUri)
		{
			this.connections = connections;
		}

		/// <summary>
		/// Sends four ints as a header, then the data as 16-bit words, on whichever connection is
		/// active at the time.
		/// </summary>
		protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
		{
			/* Message format:
			(uint) 0    Memory ID
			(uint) 1    DSP to send to
			(uint) 2    Index to start writing to
			(uint) 3    Length of data being written
			4...        (ushort) Data
			 */

			TxMessage message = TxMessage.Allocate(76, 128);

			message.AddInt(Index);
			message.AddInt(daisyChainIndex);
			message.AddInt(address);
			message.AddInt(data.Length);

			message.AddMultipleUInt16(data);

			// Data sent while no connection is active depends on ActiveConnection and is not
			// handled here.
			this.connections.ActiveConnection.SendMessage(message, false);
		}
	}
}
