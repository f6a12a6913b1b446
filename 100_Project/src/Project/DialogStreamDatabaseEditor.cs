using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;


// This operation allows original selection of proxies to be chosen
namespace Project
{
    /// <summary>
    /// Clears only caller-chosen proxies, and waits for async tasks before clearing both client and
    /// file-system data.
    /// </summary>
    internal class DialogStreamDatabaseEditor : ClearClientsWorkElement
    {
        private readonly List<ProxyClient> chosenProxies;

        public DialogStreamDatabaseEditor(int id, string name, List<ProxyClient> proxies)
            : base(id, name, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
        {
            chosenProxies = proxies;
        }

        protected override void DoTheWork()
        {
            // Find all the chosen proxies for this action
            List<ProxyClient> readyProxies = chosenProxies.Where(proxy => proxy.CommsReady && proxy.Details.AssignedToData()).ToList();

            // With no ready proxy the base clearing is skipped entirely, so nothing is cleared.
            if (readyProxies.Count > 0)
            {
                // Add the client to this operation
                AddClients(readyProxies);

                // And call the generic clearing code
                base.DoTheWork();
            }
        }
    }
}
