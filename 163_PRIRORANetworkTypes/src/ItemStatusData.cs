namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Informs a remote client of the modification status of an item.
    /// </summary>
    public class ItemStatusData
    {
        /// <summary>
        /// Parameterless constructor so the type can be created with property initialisers or by
        /// serialisers.
        /// </summary>
        public ItemStatusData()
        {
        }

        /// <summary>
        /// Name of the client whose item status is being reported.
        /// </summary>
        public string ClientName { get; set; }

        public string ItemName { get; set; }

        public ProjectItemType ItemType { get; set; }

        /// <summary>
        /// Modification status of the item association with this monitor
        /// </summary>
        public ModificationStatus ModStatus { get; set; }
    }
}
