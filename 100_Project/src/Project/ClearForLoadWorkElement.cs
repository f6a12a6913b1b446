/*
 * Clears, before a load, only the clients in the given list that are comms-ready and assigned to
 * data. It passes WaitForAsyncTasks and ClearClientAndFsData to the base clear.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ProjectLib
{
    internal class ClearForLoadWorkElement : ClearClientsWorkElement
    {
        private readonly List<ProxyClient> proxyClients;
        public ClearForLoadWorkElement(int jobId, string userDescription, List<ProxyClient> proxyClients)
            : base(jobId, userDescription, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
        {
            // Only the list reference is kept; the filtering happens when DoTheWork runs, so it
            // sees the list's contents at that time.
            this.proxyClients = proxyClients;
        }

        protected override void DoTheWork()
        {
            // Exclude clients with no projects - this saves walking the project and not finding anything to clear
            var clientsToBeCleared = proxyClients.Where(client => client.CommsReady && client.Details.AssignedToData()).ToList();
            // If no client qualifies, the base clear is skipped entirely.
            if (clientsToBeCleared.Count > 0)
            {
                AddClients(clientsToBeCleared);
                base.DoTheWork();
            }
        }
    }
}
