using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;

namespace Project
{
    /// <summary>>
    /// Loads saved data for one client to the project data structure,
    /// and possibly publishes loaded data to that client if it was online too.
    /// </summary>
    internal class AddinLoaderOutlineAttribute : ActivatorTypeOutlineAttribute
    {
        private readonly TemplateStackOutlineAttribute dataHandler;

        private static readonly SeverityTraceSource log =
            new SeverityTraceSource( "LoadProxyClientWorkElement", SourceLevels.Warning );


        public AddinLoaderOutlineAttribute(WorkElement parent, string description, ProxyClient proxy, TemplateStackOutlineAttribute handler)
            : base(parent, description, proxy)
        {
            dataHandler = handler;
        }

        /// <summary>
        /// Performs sequence of load operations for one client:
        /// - Determine what items we have on the client that can be saved
        /// - Determine if we have data for those items in the show
        /// - For those that we do have data for, send them the data
        /// </summary>
        protected override void DoTheWork()
        {
            foreach ( var w in BuildLoadWorkElements() )
            {
                w.Run();
                FeedbackData.Add( new WorkElementStringData { StringData = w.Info.UserDescription } );
            }
        }

        /// <summary>
        /// The order matters: the client is put into bulk transfer before any item loads and is
        /// returned to live mode only after every wait-for-load step.
        /// </summary>
        private IEnumerable<WorkElement> BuildLoadWorkElements()
        {
            var loadWorkElements = new List<WorkElement>();

            //Set all of this client's queues to BulkTransfer mode:
            loadWorkElements.Add(new PathListOutlineAttribute(this, CallbackOpType.LoadStart, Proxy.Details));
            loadWorkElements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.OpBulkTransfer)));

            loadWorkElements.Add(new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest(Proxy.Details.TagName)));

            //try to load every item on the client.
            var databaseItemsToLoad = ProcessIcon();

            loadWorkElements.AddRange( GenerateLoadRequests( databaseItemsToLoad ) );

            //Restore back to normal mode before we publish data
            loadWorkElements.Add(new PathListOutlineAttribute(this, CallbackOpType.LoadEnd, Proxy.Details));
            // One wait per item, queued after LoadEnd, so the client is not returned to live mode
            // while loads are still completing.
            loadWorkElements.AddRange( PublishSelection(databaseItemsToLoad) );

            loadWorkElements.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));

            loadWorkElements.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.OpLive)));
            return loadWorkElements;
        }

        /// <summary>
        /// Passed all of the client's project items from the status command. Creates
        /// a load work element for each item, using the matching saved data where there is any.
        /// </summary>
        private IEnumerable<ClientWorkElement> GenerateLoadRequests( IEnumerable<ProjectItemStatusData> items)
        {
            List<ClientWorkElement> loadElements = new List<ClientWorkElement>();
            List<BinaryProjectItemData> savedItems = InputData.OfType<BinaryProjectItemData>().ToList();

            foreach ( ProjectItemStatusData item in items )
            {
                log.TraceEvent( TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", item );

                //find all the file data associated with this source.
                List<BinaryProjectItemData> matches = dataHandler.ShowNetwork( savedItems, item ).ToList();
                // With no saved match, the item still gets a load request, carrying an item with
                // only names set, so every client item is loaded. A match list may hold several
                // entries; each gets its own request.
                if ( matches.FirstOrDefault() == null )
                {
                    LoadableBinaryItemData newItem = new LoadableBinaryItemData
                    {
                        ItemName = item.ItemName,
                        ItemFileName = item.ItemName,
                        ClientTagName = Proxy.Details.TagName
                    };

                    ClientWorkElement load =
                        new ClientWorkElement( this, Proxy, new LoadWorkRequest( Proxy.Details.TagName, item.ItemName ) );

                    log.TraceEvent( TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", item.ItemName );
                    load.InputData.Add( newItem );
                    loadElements.Add( load );
                }
                else
                {
                    foreach ( BinaryProjectItemData m in matches )
                    {
                        ClientWorkElement load =
                            new ClientWorkElement( this, Proxy, new LoadWorkRequest( Proxy.Details.TagName, m.ItemName ) );

                        log.TraceEvent( TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}", m.ItemName );
                        load.InputData.Add( m );
                        loadElements.Add( load );
                    }
                }
            }
            return loadElements;
        }
    }
}
