/*
 * Base for work elements that load the output of a data-load element into a set of clients. The
 * constructor prepares one data-version check per client and a pre-clear of all clients. A
 * subclass must set DataLoadWork, and normally run it, before calling CloseStream. CloseStream
 * feeds the loaded output to every check and runs them, pre-clears the clients and reorders them
 * with audio servers first. It then builds and runs one load element per client, records a load
 * entry in the feedback and marks each client in sync. The load source decides which data
 * converter the checks and loads use.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    internal abstract class StreamDesignerBuilderType : WorkElement
    {
        private readonly WorkElement preClearWork;
        private readonly List<WorkElement> checkVersionWorks = new List<WorkElement>();
        /// <summary>
        /// Load elements are created only inside CloseStream, once the client order is known.
        /// </summary>
        private readonly List<WorkElement> loadClientWorks = new List<WorkElement>();
        private readonly SymbolProviderBuilderType loadSource;
        private WorkElement dataLoadWork;
        private List<ProxyClient> proxyClientsForLoad;
        protected static SeverityTraceSource parentName = new SeverityTraceSource("LoadClientsWorkElement", SourceLevels.Information, true, false);

        protected StreamDesignerBuilderType(int workId, string name, List<ProxyClient> clients, SymbolProviderBuilderType source) : base(workId, name, null)
        {
            this.ProxyClientsForLoad = clients;
            this.loadSource = source;
            foreach (ProxyClient client in this.ProxyClientsForLoad)
            {
                this.checkVersionWorks.Add(new DatabaseQueueBuilderType(this, "Check data version for " + client.Details.TagName, client, this.CreateDataConverter(client)));
            }
            this.preClearWork = new ClearClientsWorkElement(this, "Pre-clear all clients prior to load", this.ProxyClientsForLoad, ClearWaitBehaviour.DontWaitForAsyncTasks, ClearDataBehaviour.ClearClientDataOnly);
        }

        private ConditionTypeBuilderType CreateDataConverter(ProxyClient client)
        {
            // Only lastSyncObject gives a CommandDesignerBuilderType, and any other source,
            // including parentName, gives an AssistantHelperBuilderType.
            if (this.loadSource == SymbolProviderBuilderType.lastSyncObject)
            {
                return new CommandDesignerBuilderType(client.Details);
            }
            return new AssistantHelperBuilderType(client.Details);
        }

        protected WorkElement DataLoadWork
        {
            get
            {
                return this.dataLoadWork;
            }
            set
            {
                this.dataLoadWork = value;
            }
        }

        protected List<ProxyClient> ProxyClientsForLoad
        {
            get
            {
                return this.proxyClientsForLoad;
            }
            set
            {
                this.proxyClientsForLoad = value;
            }
        }

        protected void CloseStream()
        {
            // Every check receives all the loaded output, not only its own client's items, and
            // each check selects its items through its converter.
            this.checkVersionWorks.ForEach(new Action<WorkElement>(this.AddLoadedData));
            List<WorkElement> source = this.checkVersionWorks;
            source.ForEach(new Action<WorkElement>(StreamDesignerBuilderType.RunCheckWork));
            // The pre-clear runs only after all version checks, so clients still hold their data
            // while it is being checked.
            this.preClearWork.Run();
            // The reordered list replaces the stored one, so the load order, the logged client
            // names and the in-sync marking all use it.
            this.ProxyClientsForLoad = this.ProxyClientsForLoad.OrderByAudioServersFirst();
            foreach (ProxyClient client in this.ProxyClientsForLoad)
            {
                PageEventArgsBuilderType item = new PageEventArgsBuilderType(this, "Load proxy client " + client.Details, client, this.CreateDataConverter(client));
                // Each load element also receives the full loaded output.
                item.InputData.AddRange(this.DataLoadWork.OutputData);
                this.loadClientWorks.Add(item);
            }
            source = this.loadClientWorks;
            source.ForEach(new Action<WorkElement>(StreamDesignerBuilderType.RunLoadWork));
            ClientModificationLogData data = new ClientModificationLogData {
                ModificationType = Modification.Load,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames = this.ProxyClientsForLoad.Select<ProxyClient, string>(new Func<ProxyClient, string>(StreamDesignerBuilderType.GetTagName)).ToList<string>()
            };
            base.FeedbackData.Add(data);
            this.ProxyClientsForLoad.ForEach(new Action<ProxyClient>(StreamDesignerBuilderType.MarkInSync));
        }

        private void AddLoadedData(WorkElement work)
        {
            work.InputData.AddRange(this.DataLoadWork.OutputData);
        }

        private static void RunCheckWork(WorkElement work)
        {
            work.Run();
        }

        private static void RunLoadWork(WorkElement work)
        {
            work.Run();
        }

        private static string GetTagName(ProxyClient client)
        {
            return client.Details.TagName;
        }

        private static void MarkInSync(ProxyClient client)
        {
            client.InSyncWithLoadedData = true;
        }
    }
}
