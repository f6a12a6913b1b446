/*
 * Base for elements that act on a single proxy client. OrderSelection runs an item-status query
 * against the client and returns the items that have a real type. FormatLine turns items into
 * wait-for-load-completion requests without running them.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    abstract class FileSerializerConditionSet : WorkElement
    {
        private ProxyClient m_oProxy;

        protected FileSerializerConditionSet(WorkElement i_oParent, string i_sDescription, ProxyClient i_oClient) 
            : base(i_oParent, i_sDescription)
        {
            Proxy = i_oClient;
        }

        protected ProxyClient Proxy
        {
            get { return m_oProxy; }
            set { m_oProxy = value; }
        }

        protected IEnumerable<ClientWorkElement> FormatLine(IEnumerable<ProjectItemStatusData> i_oItems)
        {
            var oRequestLists = new List<ClientWorkElement>();

            foreach (ProjectItemStatusData oStatusData in i_oItems)
            {
                // One wait request per item, keyed by the item name and the client tag. The caller
                // decides when they run.
                var oRequest = new WaitForLoadCompletionWorkRequest(oStatusData.ItemName, Proxy.Details.TagName);
                oRequestLists.Add(new ClientWorkElement(this, Proxy, oRequest));
            }

            return oRequestLists;
        }

        protected List<ProjectItemStatusData> OrderSelection()
        {
            // The status query runs immediately and in full. Only its ProjectItemStatusData
            // outputs are kept.
            var oClientWorkElement = new ClientWorkElement(this, Proxy, new GetItemsStatusWorkRequest(
                Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
            oClientWorkElement.Run();
            // Items whose type is None are dropped, so they get neither load nor wait requests.
            return oClientWorkElement.OutputData.OfType<ProjectItemStatusData>().Where(
                k => k.ItemType != ProjectItemType.None).ToList();
        }
    }
}
