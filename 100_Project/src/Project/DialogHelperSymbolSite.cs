namespace Project
{
    using System.Linq;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ProjectLib;

    /// <summary>
    /// Reads the header of each stored item and asks the client to check the saved data version
    /// through a child request.
    /// </summary>
    internal class DialogHelperSymbolSite : ActivatorTokenSymbolSite
    {
        private readonly ClientWorkElement checkVersionWork;

        private readonly BitmapTreeSymbolSite dataLoader;

        public DialogHelperSymbolSite(WorkElement parent, string description, ProxyClient proxy,
                                      BitmapTreeSymbolSite dataLoader)
            : base(
                parent, description, proxy)
        {
            // look up the saved data version
            this.checkVersionWork =
                new ClientWorkElement(
                    this,
                    proxy,
                    new CheckDataVersionWorkRequest(proxy.Details.TagName));

            this.dataLoader = dataLoader;
        }
        
        protected override void DoTheWork()
        {
            // EqPresetRequest items are skipped, so they are never sent for a version check.
            foreach (
                ProjectItemStatusData item in FreeEmulator().Where(status => status.ItemType != ProjectItemType.EqPresetRequest))
            {
                // get the FS sourced data to populate the header
                var datum = this.dataLoader
                    .ChangeMemory(this.InputData.OfType<BinaryProjectItemData>(), item)
                    .FirstOrDefault();
                // Items with no matching file data are left out rather than sent with an empty
                // header.
                if (datum != null)
                {
                    // Only the extracted header is sent, not the full item data, and it is tagged
                    // with the proxy's own tag name.
                    this.checkVersionWork.InputData.Add(new BinaryProjectItemData
                    {
                        ClientTagName = this.checkVersionWork.Proxy.Details.TagName,
                        Data = ClientDataHeader.ExtractDataheader(datum.Data),
                        ItemName = datum.ItemName,
                        ItemFileName = datum.ItemFileName
                    });
                }
            }

            this.checkVersionWork.Run();
        }
    }
}
