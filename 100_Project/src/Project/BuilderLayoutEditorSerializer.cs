/*
 * Runs a clear-clients work element against only those given clients whose comms are ready and
 * that are assigned to data. It waits for async tasks and uses the ClearClientAndFsData behaviour.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using System.Linq;
using System.Collections.Generic;

namespace Project
{
    class BuilderLayoutEditorSerializer : ClearClientsWorkElement
    {
        private readonly List<ProxyClient> mNNstuff;

        public BuilderLayoutEditorSerializer(int parentUri, string cancelAvailable, List<ProxyClient> containerDisposed) :
            base(parentUri, cancelAvailable, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
        {
            mNNstuff = containerDisposed;
        }
        protected override void DoTheWork()
        {
            // Filtering happens when the work runs, so later changes to the stored list count.
            List<ProxyClient> readyClients = mNNstuff.Where(p => p.CommsReady && p.Details.AssignedToData()).ToList();
            // With no qualifying client, the base work is skipped entirely.
            if (readyClients.Count > 0)
            {
                AddClients(readyClients);
                base.DoTheWork();
            }
        }
    }
}
