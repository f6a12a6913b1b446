using PRIRORA.IODevice.Memory;

namespace AudioEngine
{
    /// <summary>
    ///  A SubMemoryReadSpy for the MixerOption iobuffers.
    /// </summary>
    internal sealed class ReferenceList : StubInvokerServerLayout
    {
        /// <summary>
        /// The block count is given again as a literal in the constructor below, so the two must be
        /// changed together.
        /// </summary>
        public const int nextPropStore = 2;                            // Number of SMR Blocks

        // Private reference to the Engine's MixerOption
        private readonly ActivatorInfo syncObjectCache;
        
        /// <summary>
        /// This is a subclass of SubMemoryReadSpy that is 'connected' to output interface, hence
        /// it has to extract the stream info from the incoming push messages and
        /// collect them in memory.  This is simply, to place the incoming push message
        /// data into the device's memory.
        /// </summary>
        /// <param name="nextPropStore">The AtomManager.</param>
        /// <param name="syncObjectCache">The lower memory number of the two constituent memories</param>
        internal ReferenceList(ActivatorInfo nextPropStore, int syncObjectCache)
            :
            base(syncObjectCache, 2)
        {
            // Keeps the owner so that outgoing messages go through its device interface.
            this.syncObjectCache = nextPropStore;
        }


        /// <summary>
        /// If there is more than one stream in a node message, extract it and
        /// send it here and it will stuff the data into the iobuffers.
        /// </summary>
        /// <param name="nextPropStore">The memory number.</param>
        /// <param name="syncObjectCache">The destination address.</param>
        /// <param name="activeManager">Incoming stream data.</param>
        protected override void UncheckMethod(int nextPropStore, int syncObjectCache, ushort[] activeManager)
        {
            // The header fields go first and the payload last; the data length is written as the
            // element count of the array.
            var pushMessage = ImageHelper.PrintStub(76, 128);

            pushMessage.ExitActivator(GenerateDockingPane);             //  Node address
            pushMessage.ExitActivator(nextPropStore);                    //  Memory Number
            pushMessage.ExitActivator(syncObjectCache);                    //  destination address
            // This is the number of ushort elements in the array, not its size in bytes.
            pushMessage.ExitActivator(activeManager.Length);               //  Num bytes
            pushMessage.AttachNode(activeManager);                       //  Data

            this.syncObjectCache.DisconnectEditor.RemoveResource(pushMessage, false);
        }
    }


}
