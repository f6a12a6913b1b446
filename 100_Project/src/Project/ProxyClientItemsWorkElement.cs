/*
 * Base for work elements bound to one proxy client, giving them helpers that build child
 * ClientWorkElements addressed to that client's tag name. GetItemsStatus runs a status request at
 * once and returns its items. CreateWaitForLoadCompletionElements only builds one wait request per
 * item and leaves running them to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// A base class for work elements that act on the items of one proxy client
    /// </summary>
    internal abstract class ProxyClientItemsWorkElement : WorkElement
    {
        private ProxyClient proxy;
        
        protected ProxyClientItemsWorkElement(WorkElement parent, string description, ProxyClient proxyClient)
            : base(parent, description)
        {
            Proxy = proxyClient;
        }

        protected ProxyClient Proxy
        {
            get => proxy;
            set => proxy = value;
        }

        protected IEnumerable<ClientWorkElement> CreateWaitForLoadCompletionElements(IEnumerable<ProjectItemStatusData> items)
        {
            var result = new List<ClientWorkElement>();

            foreach (var item in items)
            {
                // Each wait element is created with this element as its parent.
                var request = new WaitForLoadCompletionWorkRequest(item.ItemName, Proxy.Details.TagName);
                
                result.Add(new ClientWorkElement(this, Proxy, request));
            }

            return result;
        }

        protected List<ProjectItemStatusData> GetItemsStatus()
        {
            var statusWorker = new ClientWorkElement(this, Proxy,
                new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));

            statusWorker.Run();
            
            // TemporaryIndexed items are dropped here, so every subclass sees only the other item
            // types.
            return statusWorker.OutputData.OfType<ProjectItemStatusData>()
                                          .Where(item => item.ItemType != ProjectItemType.TemporaryIndexed)
                                          .ToList();
        }
    }
}
