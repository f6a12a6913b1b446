/*
 * Receives memory-push messages from the DSP and writes their payload into one of the memory
 * controllers passed in. The constructor registers HandlePushMessage with the connections under
 * the number 77, and only when Options.UsesLiveDsp is set, so otherwise no pushes are handled.
 * Each message holds four 32-bit ints (controller index, daisy-chain index, address, word count)
 * followed by that many 32-bit words, and they are read in that order.
 */
using System;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.Options;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.MemoryPool;

namespace AudioEngine
{
	internal class ControlOptions
    {
        private readonly DomainType[] memoryControllers;
        private readonly DspConnections connections;
        private readonly uint[] pushBuffer;

		public ControlOptions(DspConnections connections, DomainType[] memoryControllers)
		{
			this.connections = connections;
            this.memoryControllers = memoryControllers;
            // Shared by every message; the range check below caps size at 1024, so 2048 entries
            // are always enough.
            pushBuffer = new uint[2048];

			if (PRIRORA.Options.Options.UsesLiveDsp)
            {
                this.connections.EnableDeployment(77, 
                    new PluginLoader(HandlePushMessage));
            }
		}

        private void HandlePushMessage(PageCollection message)
        {
            // Messages from any source other than the active connection are dropped without being
            // read.
            if (connections.MessageSourceIsActiveConnection(message.EnableDeployment))
            {
                int memoryNum = message.ViewForm();
                int daisyChainIndex = message.ViewForm();
                int address = message.ViewForm();
                int size = message.ViewForm();

                if (memoryNum < 0 || memoryNum >= memoryControllers.Length)
                {
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
                }

                // Written as address > 1024 - size so that address + size cannot overflow; e.g.
                // address 1000 with size 30 gives 1000 > 994 and is rejected, while address 0 with
                // size 1024 passes.
                if (address < 0 || size < 0 || address > 1024 - size)
                {
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
                }

                DomainType memory = memoryControllers[memoryNum];
                PriroraAssert.Assert(memory != null, "ioMemoryController != null");

                message.CleanLine(size, pushBuffer);
                memory.UpdateMemory(daisyChainIndex, address, size, pushBuffer);
            }
        }
    }
}
