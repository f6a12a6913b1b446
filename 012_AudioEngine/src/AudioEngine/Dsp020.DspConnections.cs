/*
 * Receives DSP memory messages from the active DSP connection, checks where each one points, and
 * passes its data to the matching MenuItemLoader. The constructor stores the DSP and the loader
 * array, and connects HandleMemoryMessage only when the live DSP option is on. Each accepted
 * message goes through one shared buffer.
 */
namespace AudioEngine
{
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioEngineLib.Connection;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Receives DSP020 MADI memory I/O messages.
    /// </summary>
    internal class XmlFileConverter
    {
        /// <summary>
        /// Owning reference to memory managers.
        /// </summary>
        private readonly MenuItemLoader[] memoryController;
        
        /// <summary>
        /// The owning reference to the parent DSP 020.
        /// </summary>
        private readonly DspConnections dsp;

        /// <summary>
        /// One buffer for all messages, allocated once in the constructor. Its 2048 entries are
        /// more than the largest length of 1024 that HandleMemoryMessage accepts.
        /// </summary>
        private readonly uint[] emptyBuffer;
        
        public XmlFileConverter(DspConnections dsp, MenuItemLoader[] memoryControllers)
        {
            this.dsp = dsp;
            this.memoryController = memoryControllers;

            this.emptyBuffer = new uint[2048];
            if (Options.Options.UsesLiveDsp)
            {
                // The handler is passed to ViewPage only here, so without a live DSP this class
                // never handles a memory message.
                this.dsp.ViewPage(77, this.HandleMemoryMessage);
            }
        }

        private void HandleMemoryMessage(OutlineProvider m)
        {
            // Messages whose source is not the active connection are dropped without reading their
            // fields.
            if (this.dsp.MessageSourceIsActiveConnection(m.ViewPage))
            {
                // The four ConnectPane calls read the header fields in this fixed order: memory
                // index, daisy-chain index, address, length. Reordering the calls would swap the
                // fields.
                int memoryIndex = m.ConnectPane();
                int daisyChainIndex = m.ConnectPane();
                int address = m.ConnectPane();
                int length = m.ConnectPane();

                if (memoryIndex < 0 || memoryIndex >= this.memoryController.Length)
                {
                    throw new System.ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
                }

                // Written as address > 1024 - length rather than address + length > 1024, so large
                // values cannot overflow the sum. For example, address 1000 with length 24 passes,
                // and length 25 fails.
                if (address < 0 || length < 0 || length > 1024 || address > 1024 - length)
                {
                    throw new System.ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");
                }

                var manager = this.memoryController[memoryIndex];
                PriroraAssert.Assert(manager != null, "ioMemoryController != null");

                // The payload is read into the shared buffer, and the same buffer and length go to
                // UpdateMemory.
                m.IncreaseMethod(length, this.emptyBuffer);
                manager.UpdateMemory(daisyChainIndex, address, length, this.emptyBuffer);
            }
        }
    }
}
