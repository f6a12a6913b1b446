namespace Project
{
    using PRIRORA.Diagnostics;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Base for work on a single proxy client; it builds the item list and the load completion
    /// waits.
    /// </summary>
    internal abstract class ActivatorTokenSymbolSite : WorkElement
    {
        protected ActivatorTokenSymbolSite(WorkElement parent, string description, ProxyClient proxy) : base(parent, description)
        {
            Proxy = proxy;
        }

        /// <summary>
        /// Get the proxy client
        /// </summary>
        protected ProxyClient Proxy
        {
            get => proxy;
            set => proxy = value;
        }

        /// <summary>
        /// Creates the requests to check if a client is ready to go,
        /// one for each project item data not filtered
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected IEnumerable<ClientWorkElement> ConnectEmulator(IEnumerable<ProjectItemStatusData> items)
        {
            var workElements = new List<ClientWorkElement>();

            foreach (var itemData in items)
            {
                var isDmxReadyRequest = new WaitForLoadCompletionWorkRequest(itemData.ItemName, Proxy.Details.TagName);
                workElements.Add(new ClientWorkElement(this, Proxy, isDmxReadyRequest));
            }

            return workElements;
        }

        /// <summary>
        /// a collection of file names to be loaded into the client
        /// </summary>
        /// <returns></returns>
        protected List<ProjectItemStatusData> FreeEmulator()
        {
            // First get a list of project items
            var itemsStatusWorkElement = new ClientWorkElement(this, Proxy, new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
            itemsStatusWorkElement.Run();
            return itemsStatusWorkElement.OutputData.OfType<ProjectItemStatusData>().Where(item => item.ItemType != ProjectItemType.Control).ToList();
        }

        private ProxyClient proxy;
    }
}
