using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;

using PRIRORA.ProjectLib;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// This class implements the work required to load project data for a
    /// single proxy client (local or remote).
    /// </summary>
    class StoreSettingsDatabaseEditor : ServerFactoryDatabaseEditor
    {
        /*
         * Traceability
         */
        private static readonly SeverityTraceSource severityTraceSource = new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning);

        private readonly SolutionQueueDatabaseEditor itemLoader;

        /*
         * Constructors
         */
        public StoreSettingsDatabaseEditor(WorkElement parent, string description, ProxyClient proxy, SolutionQueueDatabaseEditor actFactory)
            : base(parent, description, proxy)
        {
            itemLoader = actFactory;
        }

        /*
         * Helpers
         */
        private IEnumerable<WorkElement> CreateLoadWork()
        {
            // Order matters: the queues are zeroed and the client is switched to loading mode
            // before any load request is sent.
            List<WorkElement> result = new List<WorkElement>
            {
                // Load process starts here
                // QueueListDatabaseEditor objects are used to zero the proxy's media queues before we load...
                new QueueListDatabaseEditor(this, CallbackOpType.LoadStart, Proxy.Details),

                // ...As well as making sure the proxy is showing the 'LOADING' indicator.
                new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.LoadingData)),

                // And we set the proxy into low-latency GC mode for the rebuild.
                new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest())

                // Now we create the work elements to do the real work
            };
            /*
             * GetItemsStatusWorkRequest
             */
            List<ProjectItemStatusData> itemStatuses = FreeDevice();
            // The item statuses are read from the client itself, so only items the client reports
            // get load or wait work.
            result.AddRange(GenerateLoadRequests(itemStatuses));   // Returns load work

            /* 
                * Mark the end of the load on the proxy's media queues
                */
            result.Add(new QueueListDatabaseEditor(this, CallbackOpType.LoadEnd, Proxy.Details));

            /*
                * Wait for data sets to finish.  Has to come
                * after setting the CallbackOpTypes
                */
            result.AddRange(JoinToolbox(itemStatuses));

            /*
             * Restore the proxy to low-latency GC mode, and set it back to Normal mode.
             */
            result.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            // Normal mode is restored only if every earlier element succeeded, because DoTheWork
            // stops at the first element that throws.
            result.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Normal)));

            return result;
        }

        private IEnumerable<ClientWorkElement> GenerateLoadRequests(IEnumerable<ProjectItemStatusData> pItems)
        {
            List<ClientWorkElement> work = new List<ClientWorkElement>();
            // Filtered once for all items; itemLoader chooses which entries belong to each item.
            List<BinaryProjectItemData> loadableItems = InputData.OfType<BinaryProjectItemData>().ToList();

            foreach (ProjectItemStatusData pIStat in pItems)
            {
                severityTraceSource.TraceEvent(TraceEventType.Information, 0,
                    "GenerateLoadRequests: dealing with project item '{0}'", pIStat);

                List<BinaryProjectItemData> loadData = itemLoader.EnableQueue(loadableItems, pIStat).ToList();

                // If we get no file system data, just generate a request for a null project item. This will ensure project notes are
                // still propagated when there is no actual project that was previously saved for a client.
                if (loadData.FirstOrDefault() == null)
                {
                    // The file name is set to the item name because there is no file on disk for
                    // this item.
                    LoadableBinaryItemData loadBinaryProjectItemData = new LoadableBinaryItemData()
                        {
                            ItemName = pIStat.ItemName,
                            ItemFileName = pIStat.ItemName,
                            ClientTagName = Proxy.Details.TagName
                        };

                    ClientWorkElement w = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, pIStat.ItemName));

                    severityTraceSource.TraceEvent(TraceEventType.Information, 0,
                        "LoadProxyClientWorkElement: Got null load data for {0}", pIStat.ItemName);

                    w.InputData.Add(loadBinaryProjectItemData);
                    work.Add(w);
                }
                else
                {
                    // One load request per matching data entry, so an item with several entries is
                    // loaded several times in order.
                    foreach (BinaryProjectItemData bpid in loadData)
                    {
                        ClientWorkElement w = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, bpid.ItemName));
                        severityTraceSource.TraceEvent(TraceEventType.Information, 0,
                            "LoadProxyClientWorkElement: load data for item {0}", bpid.ItemName);
                        w.InputData.Add(bpid);
                        work.Add(w);
                    }
                }
            }

            return work;
        }

        /*
         * Overriden members
         */
        protected override void DoTheWork()
        {
            // Each element runs before the next is created in sequence, and its description is
            // added to the feedback only after it finishes without throwing.
            foreach (WorkElement w in CreateLoadWork())
            {
                w.Run();
                FeedbackData.Add(new WorkElementStringData()
                    {
                        StringData = w.Info.UserDescription
                    });
            }
        }
    }
}
