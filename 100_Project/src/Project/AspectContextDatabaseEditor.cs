/*
 * Loads saved data into a set of proxy clients. The constructor builds one data-version check per
 * client and a pre-clear step. UnregisterDrive then feeds DataLoadWork's output to the version
 * checks and runs them, clears the clients, and reorders them with OrderByAudioServersFirst. It
 * then builds and runs one StoreSettingsDatabaseEditor per client, logs a Load modification and
 * marks every client in sync. DataLoadWork must be assigned before UnregisterDrive runs, because
 * its OutputData is read without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// This abstract base class is used by the 'File Load', 'File Load Recent', and 'Clear and Load Showpreset' commands.
    /// </summary>
    abstract class AspectContextDatabaseEditor : WorkElement
    {
        /// <summary>
        /// Read by CreateItemLoader for each client, so the version checks and the later load work
        /// use the same loader kind.
        /// </summary>
        private readonly XmlFileEditorDatabaseEditor loadSourceKind;

        /// <summary>
        /// The version checks and the pre-clear step are only built here; nothing runs until
        /// UnregisterDrive.
        /// </summary>
        protected AspectContextDatabaseEditor(int outputID, string fsPath, List<PRIRORA.ProjectLib.ProxyClient> proxyClients,
            XmlFileEditorDatabaseEditor loadSource)
            : base(outputID, fsPath)
        {
            // Assigned first because the loop below iterates this property.
            ProxyClientsForLoad = proxyClients;
            // Set before the loop because CreateItemLoader, called inside it, reads this field.
            loadSourceKind = loadSource;

            foreach (PRIRORA.ProjectLib.ProxyClient p in ProxyClientsForLoad)
            {
                dataVersionChecks.Add(new DockingPaneSettingsDatabaseEditor(this, "Check data version for " + p.Details.TagName, p, CreateItemLoader(p)));
            }

            // Clears client data only and does not wait for async tasks, so the clear does not
            // block on work still running on the clients.
            preClearWork = new PRIRORA.ProjectLib.ClearClientsWorkElement(this, "Pre-clear all clients prior to load",
                                                                    ProxyClientsForLoad,
                                                                    PRIRORA.ProjectLib.ClearWaitBehaviour.DontWaitForAsyncTasks,
                                                                    PRIRORA.ProjectLib.ClearDataBehaviour.ClearClientDataOnly);
        }

        private SolutionQueueDatabaseEditor CreateItemLoader(PRIRORA.ProjectLib.ProxyClient p)
        {
            // firstLog selects IconSetDatabaseEditor; every other source value falls to
            // DomainOptionsDatabaseEditor.
            if (loadSourceKind == XmlFileEditorDatabaseEditor.firstLog)
            {
                return new IconSetDatabaseEditor(p.Details);
            }
            else
            {
                return new DomainOptionsDatabaseEditor(p.Details);
            }
        }

        private WorkElement dataLoadWork;
        protected WorkElement DataLoadWork
        {
            get
            {
                return dataLoadWork;
            }
            set
            {
                dataLoadWork = value;
            }
        }

        private List<PRIRORA.ProjectLib.ProxyClient> proxyClientsForLoad;
        protected List<PRIRORA.ProjectLib.ProxyClient> ProxyClientsForLoad
        {
            get
            {
                return proxyClientsForLoad;
            }
            set
            {
                proxyClientsForLoad = value;
            }
        }

        private readonly WorkElement preClearWork;

        private readonly List<WorkElement> loadWork = new List<WorkElement>();

        private readonly List<WorkElement> dataVersionChecks = new List<WorkElement>();

        /// <summary>
        /// The steps run in sequence: inputs to the checks, the checks, the pre-clear, reordering,
        /// then the per-client loads.
        /// </summary>
        protected void UnregisterDrive()
        {
            /*
             *  Kick off preload data verification work
             */
            dataVersionChecks.ForEach(AddDataLoadOutput);
            // Runs only after every check has been given DataLoadWork's output by the ForEach
            // above.
            dataVersionChecks.ForEach(r => r.Run());

            /*
             *  Clear all clients at start of load
             */
            preClearWork.Run();

            /*
             * Ensure our clients are in the correct order, in case input data gave us
             * them in an arbitrary order.
             */
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();

            // Iterates the reordered list, so load work is created and run in that order.
            foreach (PRIRORA.ProjectLib.ProxyClient p in ProxyClientsForLoad)
            {
                StoreSettingsDatabaseEditor loadProxyClientWorkElement = new StoreSettingsDatabaseEditor(this, "Load proxy client " + p.Details, p, CreateItemLoader(p));
                // Every client gets the same full output; StoreSettingsDatabaseEditor keeps only
                // the BinaryProjectItemData entries and hands them to its loader to pick per item.
                loadProxyClientWorkElement.InputData.AddRange(DataLoadWork.OutputData);
                loadWork.Add(loadProxyClientWorkElement);
            }

            // Each element runs to its return before the next starts, in client order.
            loadWork.ForEach(w => w.Run());

            var logData = new PRIRORA.ProjectLib.ClientModificationLogData()
            {
                ModificationType = PRIRORA.ProjectLib.Modification.Load,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = new List<string>(ProxyClientsForLoad.Select(p => p.Details.TagName))
            };

            FeedbackData.Add(logData);

            // Reached only after every Run call above has returned.
            ProxyClientsForLoad.ForEach(p => p.InSyncWithLoadedData = true);
        }

        /// <summary>
        /// Used as the ForEach callback, giving each version check DataLoadWork's output as input.
        /// </summary>
        private void AddDataLoadOutput(WorkElement we)
        {
            we.InputData.AddRange(DataLoadWork.OutputData);
        }
    }
}
