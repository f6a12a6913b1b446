namespace Project
{
    using PRIRORA.ProjectLib;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Base for work that loads saved data into a set of clients: version checks, a pre-clear, then
    /// one load element per client, run in that order.
    /// </summary>
    internal abstract class EmulatorOptionsSymbolSite : WorkElement
    {
        protected EmulatorOptionsSymbolSite(int id, string description, List<ProxyClient> proxyClients, IconServiceSymbolSite source) : base(id, description)
        {
            ProxyClientsForLoad = proxyClients;
            loadSource = source;

            // One version check per client is built here, so clients added to ProxyClientsForLoad
            // later get no version check.
            foreach (var p in ProxyClientsForLoad)
            {
                versionCheckWork.Add(new DialogHelperSymbolSite(this, $"Check data version for {p.Details.TagName}", p, CreateItemDataCreator(p)));
            }
            // Clears client data only and does not wait for async tasks, so the load can start
            // before the clients finish clearing.
            clearClientsWork = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load", ProxyClientsForLoad, ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
        }

        private BitmapTreeSymbolSite CreateItemDataCreator(ProxyClient client)
        {
            // The item data creator depends on the load source, and the same choice is used for
            // both the version checks and the loads.
            if(loadSource == IconServiceSymbolSite.parentLock)
            {
                return new DeviceTableSymbolSite(client.Details);
            }

            return new ToolboxTypeSymbolSite(client.Details);
        }

        /// <summary>
        /// Get/set the work element that stores the loaded data for each client
        /// </summary>
        protected WorkElement DataLoadWork
        {
            get => dataLoadWork;
            set => dataLoadWork = value;
        }

        /// <summary>
        /// List of ProxyClients for which to load data
        /// </summary>
        protected List<ProxyClient> ProxyClientsForLoad
        {
            get => proxyClientsForLoad;
            set => proxyClientsForLoad = value;
        }

        /// <summary>
        /// DataLoadWork must be set and already run before this is called, because its OutputData
        /// feeds every check and load.
        /// </summary>
        protected void CheckNetwork()
        {
            // Check version of loadable data for each client
            versionCheckWork.ForEach(AddLoadedData);
            // Version checks run only after every check has its input data, and all checks finish
            // before the clear.
            versionCheckWork.ForEach(w => w.Run());
            // Pre-clear all clients
            clearClientsWork.Run();

            // Put any audio servers first in the list
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();

            // Load elements are added to loadWork and never removed, so calling this twice would
            // run the first set of loads again.
            foreach (var p in ProxyClientsForLoad)
            {
                var s = new PathListSymbolSite(this, "Load proxy client " + p.Details?.ToString(), p, CreateItemDataCreator(p));
                // Get the loadable item names map in
                s.InputData.AddRange(DataLoadWork.OutputData);
                loadWork.Add(s);
            }

            // Load data into the clients
            loadWork.ForEach(w => w.Run());

            // Every client in the list is logged as modified, including those that had no loadable
            // data.
            var e = new ClientModificationLogData
            {
                ModificationType = Modification.Load,               // Load
                DataModificationTime = System.DateTime.Now,
                ModifiedClientNames = ProxyClientsForLoad.Select(c => c.Details.TagName).ToList(),
            };
            // Update FeedbackData for any elements that nest this one
            FeedbackData.Add(e);

            // Mark all as inSync with loaded data (because there was no loadable data, or it was loaded).

            ProxyClientsForLoad.ForEach(c => c.InSyncWithLoadedData = true);
        }

        /// <summary>
        /// Gives a work element the data read by DataLoadWork as its input.
        /// </summary>
        private void AddLoadedData(WorkElement workElement)
        {
            workElement.InputData.AddRange(DataLoadWork.OutputData);
        }

        private readonly WorkElement clearClientsWork;
        private readonly IconServiceSymbolSite loadSource;
        private WorkElement dataLoadWork;
        private List<ProxyClient> proxyClientsForLoad;
        private readonly List<WorkElement> versionCheckWork = new List<WorkElement>();
        private readonly List<WorkElement> loadWork = new List<WorkElement>();
    }
}
