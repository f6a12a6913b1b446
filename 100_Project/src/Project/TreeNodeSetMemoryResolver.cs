/*
 * Runs a client-clearing work item over only those proxy clients whose comms are ready and that
 * are assigned to data, and skips the base work entirely when none qualify.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.ProjectLib;

namespace Project
{
    internal class TreeNodeSetMemoryResolver : ClearClientsWorkElement
    {
        private readonly List<ProxyClient> proxyClients;

        public TreeNodeSetMemoryResolver(Int32 id, String name, List<ProxyClient> proxyClients) : base(id, name, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
        {
            this.proxyClients = proxyClients;
        }

        protected override void DoTheWork()
        {
            // The stored list is filtered when the work runs, not at construction, so clients that
            // become ready after the item is created are still included.
            List<ProxyClient> ValidProxyClients = proxyClients.Where(pc => pc.CommsReady && pc.Details.AssignedToData()).ToList();

            if (ValidProxyClients.Any())
            {
                AddClients(ValidProxyClients);

                base.DoTheWork();
            }
        }
    }
}
