namespace Project
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;

    /// <summary>
    /// A work element that loads data to one client.
    /// </summary>
    internal class EditorCollectionActivityQueue : DriveTypeActivityQueue
    {
        /// <summary>
        /// The command collect work element.
        /// </summary>
        private readonly ClientWorkElement getNames;

        /// <summary>
        /// The local project queries.
        /// </summary>
        private readonly EditorScopeActivityQueue remoteProject;

        public EditorCollectionActivityQueue(WorkElement parentForErrorAndInfo, string description, ProxyClient proxyClient, EditorScopeActivityQueue remoteProject)
            : base(parentForErrorAndInfo, description, proxyClient)
        {
            // One command element collects every selected item and sends them all in a single run
            // at the end.
            this.getNames = new ClientWorkElement(this, proxyClient, new CheckDataVersionWorkRequest(proxyClient.Details.TagName));
            this.remoteProject = remoteProject;
        }

        /// <inheritdoc />
        protected override void DoTheWork()
        {
            /// First get the current status of saveable items. I use items status for this, but opening and channel seq should give the same answers.
            List<ProjectItemStatusData> ISDL = this.UpdateItemsStatus();

            /// Show only saveable items.
            List<ProjectItemStatusData> ISDL2 = ISDL.Where(o => o.ItemType != ProjectItemType.StereoLink).ToList();

            /// Next, for all items, post the work in turn to the client's loader work element.
            foreach (ProjectItemStatusData isd in ISDL2)
            {
                /// Only send items to the client processor if the ItemName is among the requested ones
                BinaryProjectItemData srcBinData = this.remoteProject.SelectItems(this.InputData.OfType<BinaryProjectItemData>(), isd).FirstOrDefault();
                // Items with no matching input data are skipped, so the client gets only the
                // requested items.
                if (srcBinData != null)
                {
                    // Only the extracted header of the source data is sent, and it is tagged with
                    // this client's tag name.
                    this.getNames.InputData.Add(new BinaryProjectItemData { ClientTagName = this.getNames.Proxy.Details.TagName, Data = ClientDataHeader.ExtractDataheader(srcBinData.Data), ItemName = srcBinData.ItemName, ItemFileName = srcBinData.ItemFileName });
                }
            }

            /// To finish off top the command client with a command then wait for it to complete.
            this.getNames.Run();
        }
    }
}
