/*
 * Loads one proxy client with project item data by building a fixed sequence of child work
 * elements and then running them. The sequence puts the load between a LoadStart and a LoadEnd
 * state change. Command mode and interactive GC mode are switched on first, and low-latency GC is
 * set and command mode switched off at the end. Load requests come from the client's non-merge
 * item status combined with settings that the supplied ClientSettingsWorkElement reads from this
 * element's InputData. Each child's user description goes to FeedbackData after it runs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    class LoadClientWorkElement : ClientLoadWorkElement
    {
        private readonly ClientSettingsWorkElement m_createSettings;
        /// <summary>
        /// The level is Warning, so the Information traces in GenerateLoadWorkElements are filtered
        /// out unless the source level is changed.
        /// </summary>
        private static readonly SeverityTraceSource LoadProxyClientWorkElementTrace =
            new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning);

        public LoadClientWorkElement(WorkElement parent, string topicName, ProxyClient client, ClientSettingsWorkElement settingsWorkElement)
            : base(parent, topicName, client)
        {
            m_createSettings = settingsWorkElement;
        }
        protected override void DoTheWork()
        {
            // Building the list already runs one status request against the client; the children
            // then run one by one in list order.
            foreach (WorkElement workElement in GetLoadWorkElements())
            {
                workElement.Run();
                FeedbackData.Add(new WorkElementStringData { StringData = workElement.Info.UserDescription});
            }
        }
        private IEnumerable<WorkElement> GetLoadWorkElements()
        {
            var loadStuff = new List<WorkElement>
                {
                    new ClientLoadStateChange(this, CallbackOpType.LoadStart, Proxy.Details),
                    // enable command mode for load
                    new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Enabled)),
                    new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest())
                };

            // This is a materialised list, so the load steps and the wait steps use the same
            // status snapshot without a second query.
            IEnumerable<ProjectItemStatusData> projectItemStatusData = GetNonMergeProjectItemStatus();
            loadStuff.AddRange(GenerateLoadWorkElements(projectItemStatusData));
            loadStuff.Add(new ClientLoadStateChange(this, CallbackOpType.LoadEnd, Proxy.Details));
            // The wait steps come after LoadEnd, so the end notification is sent before each
            // item's completion is awaited.
            loadStuff.AddRange(GenerateWaitForLoadCompleteWorkElements(projectItemStatusData));

            loadStuff.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            loadStuff.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Disabled)));

            return loadStuff;
        }
        private IEnumerable<ClientWorkElement> GenerateLoadWorkElements(IEnumerable<ProjectItemStatusData> statusDataList)
        {
            var workElements = new List<ClientWorkElement>();
            // This is read once, outside the loop, so every status item is matched against the
            // same set of binary items.
            var binaryProjectItemDatas = InputData.OfType<BinaryProjectItemData>().ToList();
            foreach (ProjectItemStatusData statusData in statusDataList)
            {
                LoadProxyClientWorkElementTrace.TraceEvent(TraceEventType.Information, 0,
                    "GenerateLoadRequests: dealing with project item '{0}'", statusData);
                List<BinaryProjectItemData> loadDatas = m_createSettings.ReadClientSettings(binaryProjectItemDatas,
                                                                                            statusData).ToList();
                // When no settings data comes back for the item, a single load request is made
                // with a LoadableBinaryItemData named after the status item. For example, item
                // 'Scene1' gets an ItemName and an ItemFileName of 'Scene1'.
                if (loadDatas.FirstOrDefault() == null)
                {
                    var loadableDataItem = new LoadableBinaryItemData()
                                               {
                                                   ItemName = statusData.ItemName,
                                                   ItemFileName = statusData.ItemName,
                                                   ClientTagName = Proxy.Details.TagName
                                               };
                    var clientWork = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, statusData.ItemName));

                    LoadProxyClientWorkElementTrace.TraceEvent(
                        TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", statusData.ItemName);
                    clientWork.InputData.Add(loadableDataItem);
                    workElements.Add(clientWork);
                }
                else
                {
                    // Otherwise there is one load request per returned data entry, each named
                    // after that entry, so one status item can turn into several loads.
                    foreach (BinaryProjectItemData loadData in loadDatas)
                    {
                        var clientWork = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, loadData.ItemName));
                        LoadProxyClientWorkElementTrace.TraceEvent(
                            TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}", loadData.ItemName);

                        clientWork.InputData.Add(loadData);
                        workElements.Add(clientWork);
                    }
                }
            }
            return workElements;
        }
    }
}
