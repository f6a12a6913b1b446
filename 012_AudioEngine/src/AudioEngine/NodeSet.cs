/*
 * Takes memory push messages from the active DSP connection and writes their payload into the
 * addressed AssemblyTable through UpdateMemory. The handler is registered in the constructor, and
 * only when live DSP is in use.
 */
namespace AudioEngine
{
	using System;

	using global::PRIRORA.AudioEngineLib;
	using global::PRIRORA.AudioEngineLib.Connection;
	using global::PRIRORA.UtilsLib;

	internal class NodeSet
	{
		private readonly AssemblyTable[] memoryControllers;
		private readonly DspConnections connections;
		/// <summary>
		/// One buffer is reused for every message; its 2048 entries exceed the 1024-word cap
		/// checked below, so any length that passes the check fits.
		/// </summary>
		private readonly uint[] buffer;
		public NodeSet(DspConnections connections, AssemblyTable[] memoryControllers)
		{
			this.connections = connections;
			this.memoryControllers = memoryControllers;
			this.buffer = new uint[2048];

			if (Options.Options.UsesLiveDsp)
			{
				this.connections.UpdateReference(77, new ToolbarInfo(this.HandlePushMessage));
			}
		}

		private void HandlePushMessage(DeviceConverter args)
		{
			// Messages from any other connection are dropped without reading their fields.
			if (this.connections.MessageSourceIsActiveConnection(args.UpdateReference))
			{
				int memoryNum = args.SortGroup();
				int daisyChainIndex = args.SortGroup();
				int address = args.SortGroup();
				int length = args.SortGroup();
				if (memoryNum < 0 || memoryNum >= this.memoryControllers.Length)
				{
					throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
				}

				// The check is written as address > 1024 - length so that no sum can overflow. For
				// example, length 1000 allows addresses 0 to 24, and length 1024 allows only 0.
				if (address < 0 || length < 0 || length > 1024 || address > 1024 - length)
				{
					throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
				}

				AssemblyTable assemblyTable = this.memoryControllers[memoryNum];
				PriroraAssert.Assert(assemblyTable != null, "ioMemoryController != null");
				args.DisposeAssembly(length, this.buffer);
				assemblyTable.UpdateMemory(daisyChainIndex, address, length, this.buffer);
			}
		}
	}
}
