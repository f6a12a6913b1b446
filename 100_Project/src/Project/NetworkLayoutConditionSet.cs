/*
 * Loads all data into one proxy client. It first builds the complete ordered list of work
 * elements, then runs each in turn and records each element's user description as feedback. The
 * order is: load-start callback, auto command mode, interactive GC mode, load requests, load-end
 * callback, wait requests, low-latency GC mode, and manual command mode. The binary item data
 * comes from InputData, which the caller fills with the output of the data-load work.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace Project
{
    class NetworkLayoutConditionSet : FileSerializerConditionSet
    {
        private static readonly SeverityTraceSource sm_oTrace = new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning);

        /// <summary>
        /// Maps a status item onto the binary entries that belong to it.
        /// </summary>
        private readonly OptionsListConditionSet m_oItemResolver;

        public NetworkLayoutConditionSet(WorkElement i_oParent, string i_sDescription, ProxyClient i_oClient, 
            OptionsListConditionSet i_oItemResolver)
            : base(i_oParent, i_sDescription, i_oClient)
        {
            m_oItemResolver = i_oItemResolver;
        }

        protected override void DoTheWork()
        {
            // CreateWorkElements returns a fully built list, so the status query inside it runs
            // before the load-start callback.
            foreach(WorkElement oWorkElement in CreateWorkElements())
            {
                oWorkElement.Run();

                // Feedback is added after each element runs, so the feedback order matches the run
                // order.
                FeedbackData.Add(new WorkElementStringData
                                     {
                                         StringData = oWorkElement.Info.UserDescription,
                                     });
            }
        }

        private IEnumerable<WorkElement> CreateWorkElements()
        {
            var oRequestLists = new List<WorkElement>
									{
                                        new ActivityResolverConditionSet(this, CallbackOpType.LoadStart, Proxy.Details),
                                        new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Auto)),
                                        new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest())
									};

            // The same item list drives both the load requests and the later wait requests.
            List<ProjectItemStatusData> oItemsToLoad = OrderSelection();

            oRequestLists.AddRange(GenerateLoadRequests(oItemsToLoad));

            // The load-end callback comes after all load requests but before any wait for
            // completion.
            oRequestLists.Add(new ActivityResolverConditionSet(this, CallbackOpType.LoadEnd, Proxy.Details));

            // Waiting for completion happens only after every load request has been issued.
            oRequestLists.AddRange(FormatLine(oItemsToLoad));

            oRequestLists.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            oRequestLists.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Manual)));

            return oRequestLists;
        }

        private IEnumerable<ClientWorkElement> GenerateLoadRequests(IEnumerable<ProjectItemStatusData> i_oItemsToLoad)
        {
            var oRequestLists = new List<ClientWorkElement>();
            // The binary data is taken once from the InputData that the parent filled, and is
            // shared across all items.
            List<BinaryProjectItemData> oProjectItems = InputData.OfType<BinaryProjectItemData>().ToList();

            foreach (ProjectItemStatusData oStatusData in i_oItemsToLoad)
            {
                sm_oTrace.TraceEvent(TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", 
                    oStatusData);

                // The resolver returns zero or more binary entries for this status item.
                List<BinaryProjectItemData> oLoadData = m_oItemResolver.DeleteStore(oProjectItems, oStatusData).ToList();
                // With no match, one fallback load request is created carrying a
                // LoadableBinaryItemData whose item and file names are both the status item name.
                if (oLoadData.FirstOrDefault() == null)
                {
                    var oBinaryData = new LoadableBinaryItemData
                    {
                        ItemName = oStatusData.ItemName, 
                        ItemFileName = oStatusData.ItemName, 
                        ClientTagName = Proxy.Details.TagName
                    };
                    var oWorkElement = new ClientWorkElement(
                        this, Proxy, 
                        new LoadWorkRequest(Proxy.Details.TagName, oStatusData.ItemName));
                    sm_oTrace.TraceEvent(TraceEventType.Information, 0, 
                        "LoadProxyClientWorkElement: Got null load data for {0}", oStatusData.ItemName);
                    oWorkElement.InputData.Add(oBinaryData);
                    oRequestLists.Add(oWorkElement);
                }
                else
                {
                    // Each matched entry becomes its own load request. For example, two resolved
                    // entries give two requests, each carrying its entry as input.
                    foreach (BinaryProjectItemData oLoadable in oLoadData)
                    {
                        var oWorkElement = new ClientWorkElement(
                            this, Proxy, 
                            new LoadWorkRequest(Proxy.Details.TagName, oLoadable.ItemName));
                        sm_oTrace.TraceEvent(TraceEventType.Information, 0, 
                            "LoadProxyClientWorkElement: load data for item {0}", oLoadable.ItemName);
                        oWorkElement.InputData.Add(oLoadable);
                        oRequestLists.Add(oWorkElement);
                    }
                }
            }

            return oRequestLists;
        }

    }
}
