/*
 * Collects the data header of each non-temporary item of one proxy client and sends them all to
 * that client in one CheckDataVersionWorkRequest. The item list comes from GetItemsStatus, and the
 * matching binary data comes from InputData through the command options. The child request element
 * is created in the constructor and runs once, after all headers are queued.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace PRIRORA.ProjectLib
{
    internal class CheckDataVersionWorkElement : ProxyClientItemsWorkElement
    {
        private readonly ClientWorkElement checkVersionWork;
        private readonly CommandOptionsDriveConverter commandOptions;

        public CheckDataVersionWorkElement(WorkElement parent, string description, ProxyClient proxy, CommandOptionsDriveConverter options)
            : base(parent, description, proxy)
        {
            checkVersionWork = new ClientWorkElement(this, proxy, new CheckDataVersionWorkRequest(proxy.Details.TagName));
            commandOptions = options;
        }

        protected override void DoTheWork()
        {
            foreach (var itemStatusData in GetItemsStatus().Where(item => item.ItemType != ProjectItemType.TemporaryIndexed))
            {
                // Only the first matching binary entry is used, and items with no match add
                // nothing to the request.
                var itemData = commandOptions.SelectStandardCommands(InputData.OfType<BinaryProjectItemData>(), itemStatusData).FirstOrDefault();

                if (itemData != null)
                {
                    checkVersionWork.InputData.Add(new BinaryProjectItemData
                    {
                        ClientTagName = checkVersionWork.Proxy.Details.TagName,
                        Data = ClientDataHeader.ExtractDataheader(itemData.Data),
                        ItemName = itemData.ItemName,
                        ItemFileName = itemData.ItemFileName
                    });
                }
            }

            checkVersionWork.Run();
        }
    }
}
