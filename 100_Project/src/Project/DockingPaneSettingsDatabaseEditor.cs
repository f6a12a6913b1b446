/*
 * Checks the data version of one client's items. For every item status except presets, it finds
 * the matching item data in its input. It copies only that data's header into a
 * CheckDataVersionWorkRequest client element. Once all items are gathered, it runs that element
 * once.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class DockingPaneSettingsDatabaseEditor : ServerFactoryDatabaseEditor
    {
        #region PAPrivateInterfaces

        private readonly ClientWorkElement checkVersionWork;
        private readonly SolutionQueueDatabaseEditor itemMatcher;

        #endregion PAPrivateInterfaces

        #region PAPublicInterfaces

        public DockingPaneSettingsDatabaseEditor(WorkElement parent, string description, ProxyClient client, SolutionQueueDatabaseEditor matcher)
            : base(parent, description, client)
        {
            this.checkVersionWork = new ClientWorkElement(this, client, new CheckDataVersionWorkRequest(client.Details.TagName));
            this.itemMatcher = matcher;
        }

        #endregion PAPublicInterfaces

        #region PAProtectedInterfaces

        protected override void DoTheWork()
        {
            // Preset items are never sent for the version check.
            foreach (var itemStatus in FreeDevice().Where(status => status.ItemType != ProjectItemType.Preset))
            {
                // Find matching item data in package with same item name (and not directory as supported in V1).
                BinaryProjectItemData helper = itemMatcher.EnableQueue(InputData.OfType<BinaryProjectItemData>(), itemStatus).FirstOrDefault();
                // Items with no matching data in the input are skipped rather than treated as an
                // error.
                if (helper != null)
                {
                    // The copy carries the check element's own client tag name and only the
                    // extracted header, not the full item data.
                    checkVersionWork.InputData.Add(new BinaryProjectItemData
                    {
                        ClientTagName = checkVersionWork.Proxy.Details.TagName,
                        Data = ClientDataHeader.ExtractDataheader(helper.Data),
                        ItemName = helper.ItemName,
                        ItemFileName = helper.ItemFileName
                    });
                }

            }

            checkVersionWork.Run();
        }

        #endregion PAProtectedInterfaces
    }
}
