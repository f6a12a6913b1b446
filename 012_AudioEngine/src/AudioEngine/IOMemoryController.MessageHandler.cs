/*
 * Carries IO memory data between the host and the DSP. IOMemoryController sends validated writes
 * as message 76 on the active connection, packing memory index, daisy-chain index, address, word
 * count and the words. When live DSP is in use, IOMemoryMessageHandler passes message code 77 with
 * HandlePushMessage to ShowBitmap. Each such message from the active connection is range-checked,
 * and its words go to the controller picked by its memory number.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice.Memory;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal sealed class IOMemoryController : MemoryController
	{
		#region Constructor

		public const int ioMemoryWordIndex = 2;

		private readonly DspConnections connections;

		/// <summary>
		/// Creates a new IOMemoryController.
		/// </summary>
		/// <param name = "connections">The DspConnections object.</param>
		/// <param name = "index">Memory index.</param>
		internal IOMemoryController(DspConnections connections, int index) : base(index, ioMemoryWordIndex)
		{
			this.connections = connections;
		}

		#endregion

		#region Methods

		protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
		{
			TxMessage message = TxMessage.Allocate(76, 128);
			message.AddInt(Index);
			message.AddInt(daisyChainIndex);
			message.AddInt(address);
			message.AddInt(data.Length);
			message.AddMultipleUInt16(data);
			// Writes go only to the currently active connection, never to a dormant one.
			connections.ActiveConnection.SendMessage(message, false);
		}

		#endregion
	}

	internal class IOMemoryMessageHandler
	{
		private const int ioMemoryPushMessageCode = 77;
		private const int pushBufferLength = 2048;
		private const int maxMemoryAddress = 1024;

		private readonly IOMemoryController[] controllers;
		private readonly DspConnections connections;
		private readonly uint[] pushBuffer;

		public IOMemoryMessageHandler(DspConnections connections, IOMemoryController[] instances)
		{
			this.connections = connections;
			controllers = instances;
			pushBuffer = new uint[pushBufferLength];
			if (Options.Options.UsesLiveDsp)
			{
				// Without live DSP no handler is set up, so pushed IO memory is never handled.
				this.connections.ShowBitmap(ioMemoryPushMessageCode, HandlePushMessage);
			}
		}

		/// <summary>
		/// Handles a message containing an IO memory response to a device.
		/// </summary>
		/// <param name = "message">The received message.</param>
		private void HandlePushMessage(ConnectionConverter message)
		{
			// Messages from any other connection are dropped before any field is read.
			if (connections.MessageSourceIsActiveConnection(message.CloseBookmark))
			{
				int memoryNum = message.BatchBuildGroup();
				int messageNum = message.BatchBuildGroup();
				int address = message.BatchBuildGroup();
				int length = message.BatchBuildGroup();

				// A bad memory number throws rather than being skipped, so the exception leaves
				// this handler.
				if (memoryNum < 0 || memoryNum >= controllers.Length)
				{
					throw new System.ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
				}

				// The address must be 0 to 1024 and the span must end at or before 1024; for
				// example, address 1000 allows a length up to 24. Comparing length with
				// maxMemoryAddress - address avoids overflow from adding address and length.
				if (address < 0 || length < 0 || address > maxMemoryAddress || length > maxMemoryAddress - address || length > pushBuffer.Length)
				{
					throw new System.ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
				}

				IOMemoryController ioMemoryController = controllers[memoryNum];
				PriroraAssert.Assert(ioMemoryController != null, "ioMemoryController != null");

				// pushBuffer is shared by every message, so only its first length entries belong
				// to this one.
				message.ViewBuilder(length, pushBuffer);


				ioMemoryController.UpdateMemory(messageNum, address, length, pushBuffer);
			}
		}
	}
}
