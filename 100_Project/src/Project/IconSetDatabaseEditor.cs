using PRIRORA.ProjectLib;

// This class implements info querying code for query project list
namespace Project
{
    internal class IconSetDatabaseEditor : SolutionQueueDatabaseEditor
    {
        internal IconSetDatabaseEditor(PRIRORA.ProjectLib.ProxyClientDetails proxyDetails)
        {
            ProxyDetails = proxyDetails;
        }

        // Used for filtering in base class for returned data - determines if this text file type represents a single file
        protected override bool ExtractControl(BinaryProjectItemData itemData, string itemName)
        {
            // A match needs both the same name and this proxy's tag name.
            return itemData.ItemName == itemName && itemData.ClientTagName == ProxyDetails.TagName;
        }
    }
}
