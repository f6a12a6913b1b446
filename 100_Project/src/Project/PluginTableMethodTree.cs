/*
 * Collects a header-only copy of each saved item for one client and sends them all in a single
 * version-check request. Item statuses from UpdateToolbar, minus DriveState items, are matched
 * against the binary items in InputData through the given VectorManagerMethodTree.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;

namespace Project
{
    class PluginTableMethodTree : StoreLayoutMethodTree
    {
        private readonly ClientWorkElement checkVersionWork;
        private readonly VectorManagerMethodTree itemSource;

        public PluginTableMethodTree(WorkElement owner,
            string dataName,
            ProxyClient client, VectorManagerMethodTree output)
            : base(owner, dataName, client)
        {
            checkVersionWork = new ClientWorkElement(this, client, new CheckDataVersionWorkRequest(client.Details.TagName));
            itemSource = output;
        }

        protected override void DoTheWork()
        {
            // DriveState items are skipped, so they never enter the version check.
            var requests = UpdateToolbar().Where(x => x.ItemType != ProjectItemType.DriveState);
            foreach (var request in requests)
            {
                // Find the BinaryProject item that matches the file that we want.
                var item = itemSource.RebuildServer(InputData.OfType<BinaryProjectItemData>(), request).FirstOrDefault();
                // A request with no matching input item is skipped without any error.
                if (item != null)
                {
                    // Only the header taken from the item data is sent, tagged for the check
                    // client rather than the item's original client.
                    checkVersionWork.InputData.Add(new BinaryProjectItemData
                    {
                        ClientTagName = checkVersionWork.Proxy.Details.TagName,
                        Data = ClientDataHeader.ExtractDataheader(item.Data),
                        ItemName = item.ItemName,
                        ItemFileName = item.ItemFileName,
                    });
                }
            }

            // Runs once after the loop, so all headers go in one request. It still runs if nothing
            // matched.
            checkVersionWork.Run();
        }
    }
}
