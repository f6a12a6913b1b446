/*
 * Abstract base for loading project data into a set of proxy clients. The constructor builds one
 * data-version check per client and one pre-clear step. GenerateForm then feeds the output of
 * DataLoadWork into every check and runs the checks. It clears the clients, reorders them, and
 * builds, feeds and runs one load element per client. Last, it records a load log entry and marks
 * each client as in sync. DataLoadWork must be assigned and already hold its OutputData before
 * GenerateForm is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{
    /* WorkElement that loads a project
     *
     * Steps to follow when loading a show-file:
     *    - make sure all clients are clear
     *    - read the data from the show-file
     *    - send messages to clients to start loading the respective data
     *    - wait for loading to be completed
     */
    // ReSharper disable once InconsistentNaming
    internal abstract class FormStreamDirectoryManager : WorkElement
    {
        /// <summary>
        /// Version checks are built here from the list as it stands at construction, so reassigning
        /// ProxyClientsForLoad later does not change which clients are checked.
        /// </summary>
        protected FormStreamDirectoryManager(int id, string description, List<ProxyClient> proxyClients,
            TreeNodeInfoDirectoryManager dataFormat)
            : base(id, description)
        {
            ProxyClientsForLoad = proxyClients;
            this.dataFormat = dataFormat;

            foreach (var pClient in ProxyClientsForLoad)
            {
                checkVersionWork.Add(
                    new ResourceDesignerDirectoryManager(this, "Check data version for " + pClient.Details.TagName, pClient,
                        CreateItemDataHandler(pClient)));
            }

            clearClientsWork = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load", ProxyClientsForLoad,
                ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
        }

        /// <summary>
        /// Every call creates a new handler: the QueueDictionary variant when dataFormat equals
        /// TreeNodeInfoDirectoryManager.firstAddress, otherwise the AddinAttribute variant; the
        /// check and the load element for one client therefore never share a handler.
        /// </summary>
        private ActivityScopeDirectoryManager CreateItemDataHandler(ProxyClient client)
        {
            return dataFormat == TreeNodeInfoDirectoryManager.firstAddress
                ? (ActivityScopeDirectoryManager)new QueueDictionaryDirectoryManager(client.Details)
                : new AddinAttributeDirectoryManager(client.Details);
        }

        protected WorkElement DataLoadWork
        {
            get { return dataLoadWork; }
            set { dataLoadWork = value; }
        }

        protected List<ProxyClient> ProxyClientsForLoad
        {
            get { return proxyClientsForLoad; }
            set { proxyClientsForLoad = value; }
        }

        /// <summary>
        /// Order matters: checks receive the loaded data before any of them runs, and clients are
        /// cleared before any load element exists.
        /// </summary>
        protected void GenerateForm()
        {
            checkVersionWork.ForEach(AddLoadedData);
            checkVersionWork.ForEach(o => o.Run());
            clearClientsWork.Run();

            // The reordered list replaces the stored one, so load elements are created and run in
            // this order, and the log entry and in-sync flag below also use it.
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();

            foreach (var pClient in ProxyClientsForLoad)
            {
                var loadClient = new StoreSerializerDirectoryManager(this, "Load proxy client " + pClient.Details, pClient,
                    CreateItemDataHandler(pClient));
                // Each load element receives the full DataLoadWork output; picking the data for
                // its own client is left to that element's handler.
                loadClient.InputData.AddRange(DataLoadWork.OutputData);
                loadClientWork.Add(loadClient);
            }

            loadClientWork.ForEach(o => o.Run());

            var line = new ClientModificationLogData
            {
                ModificationType = Modification.Load,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = ProxyClientsForLoad.Select(o => o.Details.TagName).ToList()
            };

            FeedbackData.Add(line);

            // Reached only if every load element ran without throwing; nothing here catches, so a
            // failure leaves the flags unchanged.
            ProxyClientsForLoad.ForEach(o => o.InSyncWithLoadedData = true);
        }

        private void AddLoadedData(WorkElement element)
        {
            element.InputData.AddRange(DataLoadWork.OutputData);
        }

        private readonly WorkElement clearClientsWork;
        private readonly TreeNodeInfoDirectoryManager dataFormat;

        private WorkElement dataLoadWork;
        private List<ProxyClient> proxyClientsForLoad;
        private readonly List<WorkElement> checkVersionWork = new List<WorkElement>();
        private readonly List<WorkElement> loadClientWork = new List<WorkElement>();
    }
}
