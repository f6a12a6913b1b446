/*
 * Builds a data-version check for one proxy client. For each status from ProcessMethod that is not
 * binary, the supplied matcher finds the matching binary input item. A copy of that item holding
 * only its extracted data header is queued. The check then runs once with everything queued.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class NodeConverterGroupAttribute : FunctionManagerGroupAttribute
    {
        private readonly ClientWorkElement checkVersionWork;

        private readonly IconFactoryGroupAttribute itemMatcher;

        public NodeConverterGroupAttribute(WorkElement parent, string description, ProxyClient proxy, IconFactoryGroupAttribute matcher) : base(parent, description, proxy)
        {
            checkVersionWork = new ClientWorkElement(this, proxy, new CheckDataVersionWorkRequest(proxy.Details.TagName));
            itemMatcher = matcher;
        }

        protected override void DoTheWork()
        {
            // Status entries of type Binary are skipped, and every other item type is checked.
            foreach (ProjectItemStatusData status in ProcessMethod().Where(delegate(ProjectItemStatusData item)
            {
                return !(item.ItemType == ProjectItemType.Binary);
            }))
            {
                // Only the first match is used, and a status with no matching input item adds
                // nothing.
                BinaryProjectItemData itemData = itemMatcher.AttachConnection(InputData.OfType<BinaryProjectItemData>(), status).FirstOrDefault();
                if (itemData != null)
                {
                    // The queued item is tagged with the check's own proxy tag rather than the
                    // input item's tag.
                    checkVersionWork.InputData.Add(new BinaryProjectItemData
                    {
                        ClientTagName = checkVersionWork.Proxy.Details.TagName,
                        Data = ClientDataHeader.ExtractDataheader(itemData.Data),
                        ItemName = itemData.ItemName,
                        ItemFileName = itemData.ItemFileName
                    });
                }
            }
            // The check runs even when nothing was queued.
            checkVersionWork.Run();
        }
    }
}
