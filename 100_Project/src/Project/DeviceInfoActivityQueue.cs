namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;

    /// <summary>
    /// QueueableCommand that loads a single client, the CreateCollectionActivityQueue calling back with the StatusBar
    /// to provide updates so the next update to run can be constructed from the response received so far.
    /// All work to load a client must be enacted by a CreateCollectionActivityQueue, but this one will delegate to another
    /// work element to perform the next 'atom' of work that is able to proceed. This worker has an
    /// ordered list of load work workqueables that use the ProjectData that is read or has already
    /// been read. Outputs a ClientConnectedToClientMapsFinished event, after the client finished with
    /// all its work.
    /// </summary>
    internal class DeviceInfoActivityQueue : DriveTypeActivityQueue
    {
        /// <summary>
        /// Trace source for tracing errors.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "LoadProxyClientWorkElement", SourceLevels.Warning);

        private readonly EditorScopeActivityQueue addressHeader;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfoActivityQueue" /> class.
        /// </summary>
        /// <param name="queryHeader">
        /// The work this is dependent on.
        /// </param>
        /// <param name="currentKeywords">
        /// A description of this work required for tracing.
        /// </param>
        /// <param name="firstUserData">
        /// The client to action.
        /// </param>
        /// <param name="timerMap">
        /// The load scope for the client's ProjectData to load.
        /// </param>
        public DeviceInfoActivityQueue(
            WorkElement queryHeader, 
            string currentKeywords, 
            ProxyClient firstUserData, 
            EditorScopeActivityQueue timerMap)
            : base(queryHeader, currentKeywords, firstUserData)
        {
            this.addressHeader = timerMap;
        }

        /// <summary>
        /// DoTheWork does the work of asking the client to load. It generates Load requests
        /// which are added to the CreateCollectionActivityQueue and awaited. The output is that the client
        /// is loaded, which is covered by the ClientConnectedToClientMapsFinished event.
        /// </summary>
        protected override void DoTheWork()
        {
            // Requests run strictly in list order, and each finished request adds its description
            // to the feedback.
            foreach (var queueable in this.SearchPartition())
            {
                queueable.Run();
                this.FeedbackData.Add(new WorkElementStringData { StringData = queueable.Info.UserDescription });
            }
        }

        /// <summary>
        /// Generates a unique list of load requests based on the types broken out of the InputData
        /// and the items found in the ProjectData. Different load requests may sent
        /// the same data.
        /// </summary>
        /// <returns>
        /// The possible LoadWorkRequest(s).
        /// </returns>
        private IEnumerable<WorkElement> SearchPartition()
        {
            // Order matters: the load-start callback comes first, then the switch to the
            // transition command mode, then interactive GC mode, and only after that the data
            // loads.
            var workElementList = new List<WorkElement>
                                      {
                                          new FormAttributeActivityQueue(
                                              this, 
                                              CallbackOpType.LoadStart, 
                                              this.Proxy.Details), 
                                          new ClientWorkElement(
                                              this, 
                                              this.Proxy, 
                                              new CommandModeWorkRequest(
                                                  this.Proxy.Details.TagName, 
                                                  CommandMode.InTransition)), 

                                          // Set client to interactive GC mode while loading.
                                          new ClientWorkElement(
                                              this, 
                                              this.Proxy, 
                                              new SetInteractiveGcModeWorkRequest(this.Proxy.Details.TagName))
                                      };
            var itemList = this.NavigateConfig();
            workElementList.AddRange(this.SearchToolbox(itemList));
            // The load-end callback is sent after the data loads but before the items from
            // UncheckProject are run.
            workElementList.Add(new FormAttributeActivityQueue(this, CallbackOpType.LoadEnd, this.Proxy.Details));
            workElementList.AddRange(this.UncheckProject(itemList));

            // Set client back to low latency GC mode.
            workElementList.Add(new ClientWorkElement(this, this.Proxy, new SetLowLatencyGcModeWorkRequest(this.Proxy.Details.TagName)));
            // Live mode is restored last, after GC mode has gone back to low latency.
            workElementList.Add(new ClientWorkElement(this, this.Proxy, new CommandModeWorkRequest(this.Proxy.Details.TagName, CommandMode.Live)));
            return workElementList;
        }

        /// <summary>
        /// Generates a set of ClientWorkElement instances that contain load requests
        /// for a given client to process.
        /// </summary>
        /// <param name="queryHeader">
        /// The set of ProjectItemStatusData instances that hold the type of data to load.
        /// </param>
        /// <returns>
        /// A set of ClientWorkElement instances to load data for this client.
        /// </returns>
        private IEnumerable<ClientWorkElement> SearchToolbox(IEnumerable<ProjectItemStatusData> queryHeader)
        {
            var clientWorkElements = new List<ClientWorkElement>();
            // Materialised once, so every item in the loop below filters the same snapshot of the
            // binary data.
            var allBinaryData = this.InputData.OfType<BinaryProjectItemData>().ToList();

            foreach (var itemData in queryHeader)
            {
                Tracer.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "GenerateLoadRequests: dealing with project item '{0}'", 
                    itemData);
                // ToList forces the scope lookup to run once per item instead of on every
                // enumeration.
                var projectItemData = this.addressHeader.BuildAssistant(allBinaryData, itemData).ToList();
                // No matching binary data still produces a load request. A placeholder named after
                // the item is sent, so the client can still process that item.
                if (projectItemData.FirstOrDefault() == null)
                {
                    var newData = new LoadableBinaryItemData
                                      {
                                          ItemName = itemData.ItemName, 
                                          ItemFileName = itemData.ItemName, 
                                          ClientTagName = this.Proxy.Details.TagName
                                      };
                    var clientWorkElement = new ClientWorkElement(
                        this, 
                        this.Proxy, 
                        new LoadWorkRequest(this.Proxy.Details.TagName, itemData.ItemName));
                    Tracer.TraceEvent(
                        TraceEventType.Information, 
                        0, 
                        "LoadProxyClientWorkElement: Got null load data for {0}", 
                        itemData.ItemName);
                    clientWorkElement.InputData.Add(newData);
                    clientWorkElements.Add(clientWorkElement);
                }
                else
                {
                    // One item can match several binary files, and a separate load request is sent
                    // for each one.
                    foreach (var binaryData in projectItemData)
                    {
                        var clientWorkElement = new ClientWorkElement(
                            this, 
                            this.Proxy, 
                            new LoadWorkRequest(this.Proxy.Details.TagName, binaryData.ItemName));
                        Tracer.TraceEvent(
                            TraceEventType.Information, 
                            0, 
                            "LoadProxyClientWorkElement: load data for item {0}", 
                            binaryData.ItemName);
                        clientWorkElement.InputData.Add(binaryData);
                        clientWorkElements.Add(clientWorkElement);
                    }
                }
            }

            return clientWorkElements;
        }
    }
}
