/*
 * Clears client and file-system data for a chosen set of proxy clients, with the base set to wait
 * for asynchronous tasks. DoTheWork narrows the supplied list to clients that are ready to
 * communicate and assigned to data, then hands them to the base work element.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Implentaiton of the work required to clear/reset the Media Directory for specific client device tags.
    /// </summary>
    internal class SelectionSiteActivityService : ClearClientsWorkElement
    {
        private readonly List<ProxyClient> clients;

        public SelectionSiteActivityService(int productNumber, string pwd, List<ProxyClient> clientList)
            : base(productNumber, pwd, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
        {
            // The caller's list reference is kept and filtered only when DoTheWork runs, so later
            // changes to that list are seen.
            this.clients = clientList;
        }

        override protected void DoTheWork()
        {
            List<ProxyClient> deployableClients = 
                clients.Where(c => c.CommsReady && c.Details.AssignedToData()).ToList();

            // When no client qualifies, neither AddClients nor the base work runs, so nothing is
            // cleared.
            if (deployableClients.Any())
            {                
                base.AddClients(deployableClients);
                base.DoTheWork();
            }
        }
    }
}
