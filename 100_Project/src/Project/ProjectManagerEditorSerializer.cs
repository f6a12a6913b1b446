/*
 * Loads one proxy client by running a fixed sequence of work elements against it. The sequence is:
 * a load-start callback, switches into data-sync command mode and interactive GC mode, one load
 * request per matched data item, a load-end callback, waits for each item to finish loading, then
 * low-latency GC and normal command mode. The data items come from InputData, which the owning
 * loader fills from the data reader's output. The file loader decides which items belong to each
 * project item reported by the client. Each element's description is added to FeedbackData as it
 * completes.
 */
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Project {
    /// <summary>
    /// WorkElement to load a requested client with data
    /// </summary>
    internal class ProjectManagerEditorSerializer : ToolboxFactoryEditorSerializer {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning);

        /// <summary>
        /// Chosen per client by the owning loader; its PublishSelection maps the binary items to
        /// each status item.
        /// </summary>
        private readonly XmlFileLoaderEditorSerializer fileLoader;

        /// <summary>
        /// Constructor - to load data for a single client
        /// </summary>
        /// <param name="parent">Parent WorkElement</param>
        /// <param name="description">displayed description of this WorkElement</param>
        /// <param name="client">client to load</param>
        /// <param name="loader">selects the data files for each project item</param>
        public ProjectManagerEditorSerializer(WorkElement parent, string description, ProxyClient client, XmlFileLoaderEditorSerializer loader)
                    : base(parent, description, client) {
            fileLoader = loader;
        }

        protected override void DoTheWork() {
            //  LoadClientWorkElement here effectively restores client state to that it was when it was saved
            foreach (WorkElement loc_lst in CreateLoadSequence()) {
                // Elements run strictly in list order; an exception from one stops the remaining
                // elements.
                loc_lst.Run();
                FeedbackData.Add(new WorkElementStringData() { StringData = loc_lst.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> CreateLoadSequence() {
            List<WorkElement> opisLst = new List<WorkElement>{ new DomainSerializerEditorSerializer(this, CallbackOpType.LoadStart, Proxy.Details), //  signal load start to client
                                                        new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.CM_DATA_SYNC)),   //  Request client into data sync command mode
                                                         new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName))   //  Request client into interactive GC mode
                                                     };

            // The status query runs while the list is being built, before the load-start and
            // mode-change elements in it have run.
            List<ProjectItemStatusData> tmplDataLst = ReduceQueue();

            opisLst.AddRange(GenerateLoadRequests(tmplDataLst));

            opisLst.Add(new DomainSerializerEditorSerializer(this, CallbackOpType.LoadEnd, Proxy.Details));   //  signal load end
            // Waits are placed after the load-end callback and cover every status item, not only
            // those with data.
            opisLst.AddRange(AllocateContext(tmplDataLst));

            opisLst.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            opisLst.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.CM_NORMAL)));
            return opisLst;
        }

        private IEnumerable<ClientWorkElement> GenerateLoadRequests(IEnumerable<ProjectItemStatusData> statusItems) {
            List<ClientWorkElement> result = new List<ClientWorkElement>();
            // Read once, so every status item selects from the same list.
            List<BinaryProjectItemData> binDataLst = InputData.OfType<BinaryProjectItemData>().ToList();
            foreach (ProjectItemStatusData loc_tmplStatusItem in statusItems) {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0,
                    "GenerateLoadRequests: dealing with project item '{0}'", loc_tmplStatusItem);

                //  get list of files for corresponding items
                List<BinaryProjectItemData> selDataLst = fileLoader.PublishSelection(binDataLst, loc_tmplStatusItem).ToList();

                // An empty selection gives one load request carrying only names: the item name is
                // used as both item and file name, with this client's tag.
                if (selDataLst.FirstOrDefault() == null) {
                    LoadableBinaryItemData tmplEntry = new LoadableBinaryItemData {
                        ItemName = loc_tmplStatusItem.ItemName,
                        ItemFileName = loc_tmplStatusItem.ItemName,
                        ClientTagName = Proxy.Details.TagName
                    };

                    ClientWorkElement elementWork = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, loc_tmplStatusItem.ItemName));
                    ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", loc_tmplStatusItem.ItemName);
                    elementWork.InputData.Add(tmplEntry);
                    result.Add(elementWork);
                } else {
                    // Example: for status items A and B, if the loader selects two files for A and
                    // none for B, three load requests result: two for A's files and one name-only
                    // request for B.
                    foreach (BinaryProjectItemData dat in selDataLst) {
                        //  load work element...
                        ClientWorkElement elementWork = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, dat.ItemName));
                        ((TraceSource)traceSource).TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}", dat.ItemName);
                        elementWork.InputData.Add(dat);
                        result.Add(elementWork);
                    }
                }
            }

            return result;
        }
    } // end class
} // end namespace
