/*
 * An abstract root worker that loads data onto a list of proxy clients in stages. The constructor
 * creates one QueueSet version check per client and one CommandFactory pre-clear worker.
 * ResolveOptions feeds DataLoadWork's output into each version check and runs them, then runs the
 * pre-clear and reorders the clients with LineSet.OrderDisk. It then creates and runs one
 * LineTable load worker per client, records a ClientModificationLogData in FeedbackData and passes
 * the client names to the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Emulator;
using PRIRORA.NetworkTypes.Controls;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal abstract class PartitionManager : FileSerializer
    {
        private readonly FileSerializer urlList;
        private FileSerializer currentOptions;

        private List<ImageQueue> activeSession;

        /// <summary>
        /// Field initializers run before this body, so addressAvailable already exists when the
        /// version checks are added to it.
        /// </summary>
        protected PartitionManager(int jobId, string name, List<ImageQueue> clients) : base(jobId, name)
        {
            this.ProxyClientsForLoad = clients;
            foreach (var data in this.ProxyClientsForLoad)
            {
                this.addressAvailable.Add(new QueueSet(this, "Check data version for " + data.Details.TagName, data));
            }

            this.urlList = new CommandFactory(this, "Pre-clear all clients prior to load", this.ProxyClientsForLoad, TreeNodeEditor.childHandler, EmulatorType.childHandler);
        }

        protected static SeverityTraceSource childHandler = new SeverityTraceSource("LoadClientsWorkElement", SourceLevels.Information, true, false);

        private readonly List<FileSerializer> addressAvailable = new List<FileSerializer>();
        private readonly List<FileSerializer> colorInstance = new List<FileSerializer>();

        #region Properties

        protected FileSerializer DataLoadWork
        {
            get { return currentOptions; }
            set { currentOptions = value; }
        }

        protected List<ImageQueue> ProxyClientsForLoad
        {
            get { return activeSession; }
            set { activeSession = value; }
        }

        #endregion Properties

        /// <summary>
        /// DataLoadWork must be assigned before this runs, because both input passes read its
        /// OutputData. With the base UncheckDisk, a failing child rethrows and the remaining steps
        /// are skipped.
        /// </summary>
        protected void ResolveOptions()
        {
            // Inputs are attached to every version check before any of them runs, so each one sees
            // the load data when it starts.
            this.addressAvailable.ForEach(this.AddDataLoadOutput);
            this.addressAvailable.ForEach(work => work.UpdateMethod());
            this.urlList.UpdateMethod();

            // Reordering before the load workers are created means they are built, and then run by
            // ForEach, in the OrderDisk order.
            this.ProxyClientsForLoad = LineSet.OrderDisk(this.ProxyClientsForLoad);

            foreach (var data in this.ProxyClientsForLoad)
            {
                var loadWork = new LineTable(this, "Load proxy client " + data.Details, data);
                loadWork.InputData.AddRange(this.DataLoadWork.OutputData);
                this.colorInstance.Add(loadWork);
            }

            this.colorInstance.ForEach(work => work.UpdateMethod());

            // The log entry lists the names of the clients in their reordered order.
            var logData = new ClientModificationLogData
                    {
                        ModificationType = Modification.childHandler,
                        DataModificationTime = DateTime.Now,
                        ModifiedClientNames = this.ProxyClientsForLoad.Select(client => client.Details.TagName).ToList()
                    };

            this.FeedbackData.Add(logData);
            Singleton<ClientResolver>.Instance.Server.DisableNode.DisconnectBookmark(logData.ModifiedClientNames, true);
        }

        private void AddDataLoadOutput(FileSerializer work)
        {
            work.InputData.AddRange(this.DataLoadWork.OutputData);
        }
    }
}
