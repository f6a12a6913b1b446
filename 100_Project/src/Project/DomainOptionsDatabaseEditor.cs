/*
 * Matches item data to a client by item name and component type.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    internal class DomainOptionsDatabaseEditor : SolutionQueueDatabaseEditor
    {
        #region PAInternalInterfaces
        internal DomainOptionsDatabaseEditor(ProxyClientDetails details)
        {
            ProxyDetails = details;
        }
        #endregion PAInternalInterfaces

        #region PAProtectedInterfaces
        protected override bool ExtractControl(BinaryProjectItemData buffer, string currentClient)
        {
            if (buffer.ClientTagName != null)
            {
                // Matches only when the item name equals currentClient and the tag contains the
                // client's type name, case-sensitively; for example, type FrontPanel matches tag
                // "LocalFrontPanel1".
                return Equals(buffer.ItemName, currentClient) && buffer.ClientTagName.Contains(ProxyDetails.Type.ToString());
            }
            return false;
        }
        #endregion PAProtectedInterfaces
    }
}
