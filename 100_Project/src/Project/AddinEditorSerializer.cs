/*
 * Loads a list of proxy clients from data read by a work element that a subclass supplies. Loading
 * runs per-client version checks, then a pre-clear of all clients, then one load element per
 * client. The constructor builds the version-check and pre-clear elements up front. A subclass
 * must set DataLoadWork and run it before calling FreeToolbar, because that element's output data
 * is copied into every check and load element. After loading, FreeToolbar records a load entry in
 * FeedbackData and marks each client as in sync with the loaded data. CreateFileLoader picks the
 * loader type per client from the source given to the constructor.
 */
using PRIRORA.ProjectLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Project {
    /// <summary>
    /// Base WorkElement that checks data versions, clears and then loads a list of clients.
    /// </summary>
    internal abstract class AddinEditorSerializer : WorkElement {
        #region Private Fields

        private readonly WorkElement preClearWork;
        private readonly TeltanexOptionsEditorSerializer loadSource;
        /// <summary>
        /// Stays null until a subclass assigns it; FreeToolbar dereferences it, so it must be set
        /// and already run before that call.
        /// </summary>
        private WorkElement dataLoadWork;
        private List<ProxyClient> proxyClientsForLoad;
        private readonly List<WorkElement> versionCheckWork = new List<WorkElement>();
        /// <summary>
        /// Filled by FreeToolbar with one element per client, in load order.
        /// </summary>
        private readonly List<WorkElement> clientLoadWork = new List<WorkElement>();

        #endregion Private Fields

        #region Protected Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent WorkElement</param>
        /// <param name="description">displayed description of this WorkElement</param>
        /// <param name="clients">clients to load</param>
        /// <param name="source">source of the data being loaded</param>
        protected AddinEditorSerializer(int parent, string description, List<ProxyClient> clients, TeltanexOptionsEditorSerializer source)
            : base(parent, description) {
            ProxyClientsForLoad = clients;
            loadSource = source;
            foreach (ProxyClient client in ProxyClientsForLoad) {
                // Checks are only built here; their input data is attached later by AddLoadedData,
                // because DataLoadWork is not yet known while the constructor runs.
                versionCheckWork.Add(new TemplateHelperEditorSerializer(this, "Check data version for " + client.Details.TagName, client, CreateFileLoader(client)));
            }

            preClearWork = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load", ProxyClientsForLoad, ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
        }

        #endregion Protected Constructors

        #region Protected Properties

        /// <summary>
        /// Gets or sets the WorkElement that reads the data to load.
        /// </summary>
        protected WorkElement DataLoadWork {
            get {
                return dataLoadWork;
            }

            set {
                dataLoadWork = value;
            }
        }

        /// <summary>
        /// Gets or sets the clients to load.
        /// </summary>
        protected List<ProxyClient> ProxyClientsForLoad {
            get {
                return proxyClientsForLoad;
            }

            set {
                proxyClientsForLoad = value;
            }
        }

        #endregion Protected Properties

        #region Protected Methods

        /// <summary>
        /// Check data versions, clear all clients and load each of them with the read data.
        /// </summary>
        protected void FreeToolbar() {
            // Data is attached to all checks before any check runs, so each check sees the full
            // read output.
            versionCheckWork.ForEach(AddLoadedData);
            versionCheckWork.ForEach(work => work.Run());
            preClearWork.Run();

            // Reordering happens after the checks and pre-clear, so only the load elements and the
            // modification log follow the new order.
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();

            foreach (ProxyClient client in ProxyClientsForLoad) {
                ProjectManagerEditorSerializer loadWork = new ProjectManagerEditorSerializer(this, "Load proxy client " + client.Details, client, CreateFileLoader(client));
                loadWork.InputData.AddRange(DataLoadWork.OutputData);
                clientLoadWork.Add(loadWork);
            }

            clientLoadWork.ForEach(work => work.Run());

            ClientModificationLogData modificationLog = new ClientModificationLogData {
                ModificationType = Modification.Load,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = ProxyClientsForLoad.Select(client => client.Details.TagName).ToList()
            };
            FeedbackData.Add(modificationLog);

            // Reached only after every load element has run without throwing.
            ProxyClientsForLoad.ForEach(client => client.InSyncWithLoadedData = true);
        }

        #endregion Protected Methods

        #region Private Methods

        private XmlFileLoaderEditorSerializer CreateFileLoader(ProxyClient client) {
            // EmulatorListEditorSerializer always passes cancelAvailable to this class, so its
            // subclasses get MethodServiceEditorSerializer loaders; any other source gets
            // DomainTableEditorSerializer.
            if (loadSource == TeltanexOptionsEditorSerializer.cancelAvailable) {
                return new MethodServiceEditorSerializer(client.Details);
            }

            return new DomainTableEditorSerializer(client.Details);
        }

        private void AddLoadedData(WorkElement work) {
            work.InputData.AddRange(DataLoadWork.OutputData);
        }

        #endregion Private Methods

    } // end class
} // end namespace
