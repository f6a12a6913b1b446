/*
 * Receives memory-push messages with id 77 from the DSP connection and writes their data into one
 * of the given memory controllers. The constructor registers HandlePushMessage only when
 * Options.UsesLiveDsp is set; otherwise the instance never receives messages.
 */
using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.UtilsLib;
using Options;

namespace AudioEngine
{
    internal class StreamSettings
    {
        private readonly StubInvoker[] memoryControllers;
        private readonly DspConnections dspConnections;
        private readonly uint[] buffer = new uint[2048];

        public StreamSettings(DspConnections connections, StubInvoker[] controllers)
        {
            this.dspConnections = connections;
            this.memoryControllers = controllers;

            if (!Options.Options.UsesLiveDsp)
            {
                return;
            }

            this.dspConnections.OrderConfig(77, HandlePushMessage);
        }

        /// <summary>
        /// Drops messages that do not come from the active connection. The header fields are read
        /// in wire order: controller index, daisy-chain index, offset, element count. Then that
        /// many values are read into the reused buffer and handed to the controller.
        /// </summary>
        private void HandlePushMessage(AspectToken message)
        {
            if (!dspConnections.MessageSourceIsActiveConnection(message.OrderConfig))
            {
                return;
            }

            int memoryNum = message.UpdateView();
            int daisyChainIndex = message.UpdateView();

            int offset = message.UpdateView();

            int length = message.UpdateView();

            if (memoryNum < 0 || memoryNum >= this.memoryControllers.Length)
            {
                throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
            }

            // Written as offset > 1024 - length so that no int addition can overflow; offset 1000
            // with length 24 passes, length 25 fails. With offset at least 0, this also limits
            // length to 1024, well within the 2048-element buffer.
            if (offset < 0 || length < 0 || offset > 1024 - length)
            {
                throw new ArgumentException(
                    "IOMemoryPushManager: HandlePushMessage address + length out of range");
            }

            StubInvoker ioMemoryController = this.memoryControllers[memoryNum];

            PriroraAssert.Assert(ioMemoryController != null, "ioMemoryController != null");

            message.CleanDeployment(length, buffer);

            ioMemoryController.UpdateMemory(daisyChainIndex, offset, length, buffer);
        }
    }
}
