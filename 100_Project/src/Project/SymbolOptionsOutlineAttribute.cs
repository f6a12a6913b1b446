/*
 * Checks the data version of one proxy client's items against the loaded binary data. For each
 * item from ProcessIcon that is not an Ethernet item, the matcher finds input items and the first
 * match contributes a new item to a single version-check request. That new item is tagged with the
 * proxy's tag name and carries only the data header extracted from the match. Items with no match
 * are skipped, and the request runs once after all items are gathered.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class SymbolOptionsOutlineAttribute : ActivatorTypeOutlineAttribute
    {
        private readonly ClientWorkElement checkVersionWork;
        private readonly TemplateStackOutlineAttribute itemMatcher;

        public SymbolOptionsOutlineAttribute( WorkElement parent, string description, ProxyClient proxy, TemplateStackOutlineAttribute matcher )
            : base( parent, description, proxy )
        {
            // The version-check request is built once here, and every matched item below is added
            // to its input before it runs.
            checkVersionWork = new ClientWorkElement( this, proxy, new CheckDataVersionWorkRequest( proxy.Details.TagName ) );
            itemMatcher = matcher;
        }

        protected override void DoTheWork()
        {
            foreach (ProjectItemStatusData itemData in ProcessIcon().Where(item => item.ItemType != ProjectItemType.Ethernet))
            {
                BinaryProjectItemData file = itemMatcher.ShowNetwork(InputData.OfType<BinaryProjectItemData>(), itemData).FirstOrDefault();
                if (file != null)
                {
                    checkVersionWork.InputData.Add(new BinaryProjectItemData
                    {
                        ClientTagName = checkVersionWork.Proxy.Details.TagName,
                        Data = ClientDataHeader.ExtractDataheader(file.Data),
                        ItemName = file.ItemName,
                        ItemFileName = file.ItemFileName
                    });
                }
            }

            checkVersionWork.Run();
        }
    }
}
