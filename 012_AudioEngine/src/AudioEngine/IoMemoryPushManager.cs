/*
 * Receives pushed IO memory contents from the active DSP connection and forwards them to the
 * matching IoMemoryController. The constructor registers HandlePushMessage for command 77 only
 * when live DSP is in use. Each message carries a memory number, a daisy-chain index, a start
 * address and a word count, followed by the words. After range checks the words are read into one
 * reused buffer and passed to UpdateMemory.
 */
using System;

using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class IoMemoryPushManager
    {
        private const    int                    kPushDataCommand = 77;
        private const    int                    kBufferLength    = 2048;
        /// <summary>
        /// Upper bound for address + length; it also keeps every accepted length within
        /// wordBuffer's 2048 entries.
        /// </summary>
        private const    int                    kMaxWordLength   = 1024;

        private readonly IoMemoryController[]   ioMemoryControllers;
        private readonly DspConnections         connections;
        private readonly UInt32[]               wordBuffer;

        public IoMemoryPushManager(DspConnections connections, IoMemoryController[] ioMemoryControllers)
        {
            this.connections         = connections;
            this.ioMemoryControllers = ioMemoryControllers;
            wordBuffer = new UInt32[kBufferLength];

            if (Options.Options.UsesLiveDsp)
            {
                this.connections.RegisterPushMessageHandler(kPushDataCommand, HandlePushMessage);
            }
        }

        private void HandlePushMessage(ConnectionMessage message)
        {
            // Messages from any connection other than the active one are ignored without error.
            if (connections.MessageSourceIsActiveConnection(message.Source))
            {
                var memoryNum       = message.GetInt();
                var daisyChainIndex = message.GetInt();
                var address         = message.GetInt();
                var length          = message.GetInt();

                if (memoryNum < 0 || memoryNum >= ioMemoryControllers.Length)
                {
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
                }

                // Written as address > 1024 - length so that no address + length sum can overflow;
                // e.g. address 1000 with length 24 passes, while length 25 throws.
                if (address < 0 || length < 0 || address > kMaxWordLength - length)
                {
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
                }

                IoMemoryController ioMemoryController = ioMemoryControllers[memoryNum];
                PriroraAssert.Assert(ioMemoryController != null, "ioMemoryController != null");
                message.ReadUInts(length, wordBuffer);

                ioMemoryController.UpdateMemory(daisyChainIndex, address, length, wordBuffer);
            }
        }
    }
}
