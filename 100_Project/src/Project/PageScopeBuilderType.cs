/*
 * Base for work elements that act on one client through its proxy. ClosePartition runs an
 * items-status request for the client, without merged requests, and returns only items whose type
 * is not XML. UnregisterXmlFile builds one wait-for-load-or-clear element per given item but does
 * not run them.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using System.Collections.Generic;
using System.Linq;

namespace Project
{
    internal abstract class PageScopeBuilderType : WorkElement
    {
        private ProxyClient proxy;

        protected PageScopeBuilderType(WorkElement parent, string name, ProxyClient proxyClient) : base(parent, name, null)
        {
            this.Proxy = proxyClient;
        }

        protected ProxyClient Proxy
        {
            get
            {
                return this.proxy;
            }
            set
            {
                this.proxy = value;
            }
        }

        /// <summary>
        /// The caller decides when and whether the returned elements run, and an empty input gives
        /// an empty list.
        /// </summary>
        protected IEnumerable<ClientWorkElement> UnregisterXmlFile(IEnumerable<ProjectItemStatusData> items)
        {
            List<ClientWorkElement> list = new List<ClientWorkElement>();
            foreach (ProjectItemStatusData data in items)
            {
                WaitForLoadCompletionWorkRequest request = new WaitForLoadCompletionWorkRequest(data.ItemName, this.Proxy.Details.TagName);
                ClientWorkElement item = new ClientWorkElement(this, "Wait for Load/Clear finish on item " + data.ItemName, this.Proxy, request);
                list.Add(item);
            }
            return list;
        }

        protected List<ProjectItemStatusData> ClosePartition()
        {
            ClientWorkElement element = new ClientWorkElement(this, "Get project items status", this.Proxy, new GetItemsStatusWorkRequest(this.Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
            // The status request runs before its output is read, and an empty status list gives an
            // empty result.
            element.Run();
            return element.OutputData.OfType<ProjectItemStatusData>().Where<ProjectItemStatusData>(PageScopeBuilderType.IsNotXmlItem).ToList<ProjectItemStatusData>();
        }

        private static bool IsNotXmlItem(ProjectItemStatusData item)
        {
            return (item.ItemType != ProjectItemType.XML);
        }
    }
}
