/*
 * Receives memory-push messages from the active DSP connection and hands their data to the
 * PluginManager picked by the message's memory number. The constructor hooks HandlePushMessage
 * only when live DSP use is enabled. Each accepted message is unpacked, range-checked and passed
 * on through one shared buffer.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class DialogStream
    {
        /// <summary>
        /// IO memory controllers, indexed by memory number.
        /// </summary>
        private readonly PluginManager[] memoryControllers;

        private readonly DspConnections connections;

        /// <summary>
        /// Reused by every message. Its 2048 entries exceed the 1024 that any single message can
        /// pass the length check with.
        /// </summary>
        private readonly uint[] buffer;

        /// <summary>
        /// Initialise the DIalog Stream and tell Assistant to send back update messages when they occur.
        /// </summary>
        public DialogStream(DspConnections connections, PluginManager[] ioMemories)
        {
            this.connections = connections;
            memoryControllers = ioMemories;
            buffer = new uint[2048];
            // Without live DSP the handler is never hooked here, so no pushes reach the
            // controllers.
            if (Options.Options.UsesLiveDsp)
            {
                this.connections.DisconnectContext(
                    77,
                    new QueueToken(HandlePushMessage));
            }
        }

        /// <summary>
        /// Method by which memory pushes are handled.
        /// </summary>
        /// <param name="message">The message containing the push</param>
        private void HandlePushMessage(ActivityInvoker message)
        {
            if (connections.MessageSourceIsActiveConnection(message.CloneForm))
            {
                // Values are read in the order PluginManager.SendValidatedData writes them: memory
                // index, daisy chain, address, length.
                int memoryNum = message.DetachControl();
                int daisy = message.DetachControl();
                int addr = message.DetachControl();
                int len = message.DetachControl();

                if (memoryNum < 0 || memoryNum >= memoryControllers.Length)
                {
                    throw new System.ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
                }

                // Written as len > 1024 - addr so the sum cannot overflow. For example, addr 1000
                // with len 30 fails, since 30 exceeds 24.
                if (addr < 0 || len < 0 || len > 1024 - addr)
                {
                    throw new System.ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
                }

                PluginManager memoryController = memoryControllers[memoryNum];

                PriroraAssert.Assert((memoryController != null), "ioMemoryController != null");

                message.CheckWindow(len, buffer);

                memoryController.UpdateMemory(daisy, addr, len, buffer);
            }
        }
    }
}
