/*
 * Receives pushed memory writes from the DSP and hands them to the matching memory controller.
 * When live DSP is enabled, the constructor subscribes HandlePushMessage to message group 77. Each
 * message from the active connection carries a controller index, a daisy chain index, an address
 * and a length, followed by the data. The index and the address range are checked before the data
 * goes to that controller's UpdateMemory.
 */
using System;

using AudioEngine;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    class ActivatorSet
    {
        /// <summary>
        /// Indexed by the controller number taken from each message; slots may not be null, which
        /// is asserted per message.
        /// </summary>
        private readonly ProcessProvider[] memoryControllers;
        private readonly DspConnections connections;
        /// <summary>
        /// One buffer is reused for every message rather than allocated per call, so its contents
        /// are only valid until the next message is handled.
        /// </summary>
        private readonly UInt32[] buffer;
        public ActivatorSet(DspConnections connections, ProcessProvider[] memoryControllers)
        {
            this.connections = connections;
            this.memoryControllers = memoryControllers;

            buffer = new UInt32[2048];

            if (Options.Options.UsesLiveDsp)
            {
                // Without live DSP no handler is registered, so the instance never forwards
                // anything.
                this.connections.CheckGroup(77, HandlePushMessage);
            }
        }

        private void HandlePushMessage(TemplateSet message)
        {
            // Messages whose source is not the active connection are dropped silently, without any
            // error.
            if (connections.MessageSourceIsActiveConnection(message.OpenAction))
            {
                // The four HideTemplate calls are taken in this fixed order, so the sender must
                // put the values in the same order.
                var memoryNum = (int)message.HideTemplate();
                var daisyChainIndex = message.HideTemplate();
                var address = (int)message.HideTemplate();
                var length = (int)message.HideTemplate();

                if (memoryNum < 0 || memoryNum >= memoryControllers.Length)
                {
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
                }
                // Keeps address + length within 1024 without risking overflow in the sum. For
                // example, address 1000 with length 30 gives 30 > 24 and throws, and an address
                // above 1024 makes the limit negative, so it also throws.
                if (address < 0 || length < 0 || length > 1024 - address)
                {
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
                }

                var ioMemoryController = memoryControllers[memoryNum];
                PriroraAssert.Assert(ioMemoryController != null, "ioMemoryController != null");
                
                // The same buffer passed here is then given to UpdateMemory along with the length.
                message.UncheckView(length, buffer);

                ioMemoryController.UpdateMemory(daisyChainIndex, address, length, buffer);
            }
        }
    }
}
