/*
 * Sends validated memory writes for one controller over the active DSP connection. Each message
 * carries the controller index, daisy-chain index, address, word count and the 16-bit data words.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.IODevice.Memory;
using PRIRORA.UtilsLib;
using System;

namespace AudioEngine
{
	internal sealed class ConditionSerializer : MemoryController
	{
		internal ConditionSerializer(DspConnections connections, int index) : base(index, 2)
		{
			this.connections = connections;
		}

		protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
		{
			var txMessage = TxMessage.Allocate(76, 128);
			txMessage.AddInt(Index);
			txMessage.AddInt(daisyChainIndex);
			txMessage.AddInt(address);
			txMessage.AddInt(data.Length);
			txMessage.AddMultipleUInt16(data);
			connections.ActiveConnection.SendMessage(txMessage, false);
		}

		private readonly DspConnections connections;

		public const int outputCollection = 2;
	}
}
