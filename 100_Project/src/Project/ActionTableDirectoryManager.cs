/*
 * Runs a clear-clients work step over a shared client list, restricted to the clients that are
 * ready to communicate and assigned to data; the base step is set up to wait for async tasks and
 * to apply the ClearClientAndFsData behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ActionTableDirectoryManager : ClearClientsWorkElement
    {
        readonly List<ProxyClient> clients;

        public ActionTableDirectoryManager(int id, string name, List<ProxyClient> clients)
            : base(id, name, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
        {
            this.clients = clients; 
        }
        protected override void DoTheWork()
        {
            // The filter runs on every call, so a client joins or drops out according to its
            // current state; ToList snapshots the result before it is handed on.
            var proxyClients = clients.Where(c => c.CommsReady && c.Details.AssignedToData()).ToList();

            // When no client qualifies, nothing is added and the base work is skipped entirely.
            if (proxyClients.Count > 0)
            {
                AddClients(proxyClients);

                base.DoTheWork();
            }
        }
    }
}
