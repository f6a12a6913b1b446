/*
 * Base for steps that act on one proxy client. It keeps the client and offers helpers that query
 * the client's item statuses and build wait-for-load-completion steps for them.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    internal abstract class FunctionManagerGroupAttribute : WorkElement
    {
        private ProxyClient proxy;
        protected FunctionManagerGroupAttribute( WorkElement parent, string description, ProxyClient proxyClient)
            : base(parent, description, null)
        {
            Proxy = proxyClient;
        }

        protected ProxyClient Proxy
        {
            get => proxy;
            set => proxy = value;
        }

        protected IEnumerable<ClientWorkElement> ReplaceAspect( IEnumerable<ProjectItemStatusData> items)
        {
            // The steps are created but not run; an empty item list gives an empty result.
            var e = new List<ClientWorkElement>();
            foreach (var t in items)
            {
                var p = new WaitForLoadCompletionWorkRequest(t.ItemName, Proxy.Details.TagName);
                e.Add(new ClientWorkElement(this, Proxy, p));
            }
            return e;
        }
        protected List<ProjectItemStatusData> ProcessMethod()
        {
            // The status request runs at once, and items of type PatchView are dropped from what
            // it returns.
            var e = new ClientWorkElement(this, Proxy, new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
            e.Run();
            return e.OutputData.OfType<ProjectItemStatusData>().Where(item => item.ItemType != ProjectItemType.PatchView).ToList();
        }
    }
}
