/*
 * Sends one data-version check request to a proxy client, covering every non-script item from
 * OpenPage. For each such item, it asks the supplied designer for the matching loaded binary item
 * and copies it with only its data header. The copy is queued on a single ClientWorkElement, which
 * runs once after all items are gathered.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class BookmarkScopeMemoryResolver : ActivatorListMemoryResolver
    {
        private readonly ClientWorkElement _loadingWork;
        private readonly DockingPaneFactoryMemoryResolver _loadingDesigner;

        public BookmarkScopeMemoryResolver(WorkElement element, string path, ProxyClient proxyClient, DockingPaneFactoryMemoryResolver loadingDesigner)
            : base(element, path, proxyClient)
        {
            _loadingWork = new ClientWorkElement(this, proxyClient, new CheckDataVersionWorkRequest(proxyClient.Details.TagName));
            _loadingDesigner = loadingDesigner;
        }

        protected override void DoTheWork()
        {
            foreach (ProjectItemStatusData data in OpenPage().Where(d => d.ItemType != ProjectItemType.Script))
            {
                BinaryProjectItemData newItem = _loadingDesigner.LoadEditor(InputData.OfType<BinaryProjectItemData>(), data).FirstOrDefault();
                // An item that has no match in InputData is skipped and does not appear in the
                // request.
                if (newItem != null)
                {
                    // The copy takes its tag from the request's proxy rather than from the matched
                    // item.
                    _loadingWork.InputData.Add(new BinaryProjectItemData { ClientTagName = _loadingWork.Proxy.Details.TagName, Data = ClientDataHeader.ExtractDataheader(newItem.Data), ItemName = newItem.ItemName, ItemFileName = newItem.ItemFileName });
                }
            }

            _loadingWork.Run();
        }
    }
}
