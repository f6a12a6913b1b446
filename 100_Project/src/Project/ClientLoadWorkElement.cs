/*
 * Base for work elements that load one proxy client: it holds that client and builds child
 * ClientWorkElements bound to it. GetNonMergeProjectItemStatus runs a status query against the
 * client at once and keeps only items that are not merge requests.
 * GenerateWaitForLoadCompleteWorkElements turns such a list into wait requests, one per item,
 * which are returned unrun for the subclass to run later.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    abstract class ClientLoadWorkElement : WorkElement
    {
        private ProxyClient m_proxyClient;

        protected ClientLoadWorkElement(WorkElement parent, string projectFileFolder, ProxyClient proxyClient) : base (parent, projectFileFolder)
        {
            Proxy = proxyClient;
        }

        protected ProxyClient Proxy
        {
            get { return m_proxyClient; }
            set { m_proxyClient = value; }
        }

        protected IEnumerable<ClientWorkElement> GenerateWaitForLoadCompleteWorkElements(IEnumerable<ProjectItemStatusData> statusDataList)
        {
            var clientWorkRequests = new List<ClientWorkElement>();
            foreach (ProjectItemStatusData statusData in statusDataList)
            {
                var r = new WaitForLoadCompletionWorkRequest(statusData.ItemName, Proxy.Details.TagName);
                clientWorkRequests.Add(new ClientWorkElement(this, Proxy, r));
            }
            return clientWorkRequests;
        }
        protected List<ProjectItemStatusData> GetNonMergeProjectItemStatus()
        {
            var cwe = new ClientWorkElement(this, Proxy, new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
            // OutputData is read straight after Run, so the status results must be in place once
            // Run returns.
            cwe.Run();
            // Merge requests are filtered out here as well as by the NoMergeRequests mode, and any
            // output that is not ProjectItemStatusData is dropped by OfType.
            return cwe.OutputData.OfType<ProjectItemStatusData>().Where(d => d.ItemType != ProjectItemType.MergeRequest).ToList();
        }
    }
}
