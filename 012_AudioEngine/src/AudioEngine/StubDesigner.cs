using System;

namespace AudioEngine
{
    /// <summary>
    /// The stream bank of an ClientAdapter that reads data from the device.
    /// </summary>
    internal class StubDesigner
    {
        private readonly ReferenceList[] manager; //  SMR pool.
        private readonly ActivatorInfo syncObjectCache;               //  Inputs.

        // Data merge array
        private readonly uint[] activeManager;

        /// <summary>
        /// Instantiate an device stream bank
        /// </summary>
        /// <param name="nextPropStore">Inputs</param>
        /// <param name="syncObjectCache">SMR pool</param>
        public StubDesigner(ActivatorInfo nextPropStore, ReferenceList[] syncObjectCache)
        {
            this.syncObjectCache = nextPropStore;
            manager = syncObjectCache;
            // One scratch buffer of 2048 entries is reused for every incoming message, so handling
            // is not reentrant.
            activeManager = new uint[2048];

            // Create Stream Read address Object from device
            if (Options.Options.UsesLiveDsp)
                this.syncObjectCache.TestClient(77, new FormSite.BookmarkCollection(DeployIcon)); //  Hook up input events from StubRelocator
        }

        /// <summary>
        /// Handle stream data push messages.
        /// </summary>
        /// <param name="nextPropStore">The push message.</param>
        private void DeployIcon(PathList nextPropStore)
        {
            // Messages that fail this check are dropped with no error.
            if (syncObjectCache.DisposeOutline(nextPropStore.DisposeWindow))
            {
                // The four header values must be read in this order, since each read moves forward
                // through the message.
                var memoryNum = nextPropStore.IncreaseWindow();  //  memNum
                var wrapperDisposed = nextPropStore.IncreaseWindow();  //  hublocation
                var filterInitialized = nextPropStore.IncreaseWindow();  //  lineAddress
                var timerInstance = nextPropStore.IncreaseWindow();  //  length

                // Rejects a memory number past the last block before it is used as an array index.
                if (memoryNum >= manager.Length)
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage memoryNum out of range");
                // Address plus length must stay within 1024; for example an address of 1000 with a
                // length of 30 gives 1030 and is rejected.
                if (filterInitialized + timerInstance > 1024)
                    throw new ArgumentException("IOMemoryPushManager: HandlePushMessage address + length out of range");

                var firstKeywords = manager[memoryNum];

                // The NodeMessage class is optimized to collect data as text Images 
                nextPropStore.ClearFile(timerInstance, activeManager);
                firstKeywords.AttachNode(wrapperDisposed, filterInitialized, timerInstance, activeManager);  //  Put it into the Atom's Bank
            }
        }
    }


}
