namespace Project
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;

    /// <summary>
    /// A work element that keeps track of a client.
    /// </summary>
    internal abstract class DriveTypeActivityQueue : WorkElement
    {
        #region ctors

        /// <inheritdoc />
        protected DriveTypeActivityQueue(WorkElement parentForErrorAndInfo, string description, ProxyClient proxyClient)
             : base(parentForErrorAndInfo, description)
        {
            // Every command built by this element is addressed to this one client.
            this.Proxy = proxyClient;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the proxy that will be addressed by this work element.
        /// </summary>
        protected ProxyClient Proxy { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Builds one wait for load completion command per item; none of them run here.
        /// </summary>
        protected IEnumerable<ClientWorkElement> CloseProject(IEnumerable<ProjectItemStatusData> items)
        {
            var wels = new List<ClientWorkElement>();
            foreach (ProjectItemStatusData isd in items)
            {
                // The request is keyed by item name and the client tag.
                var closereq = new WaitForLoadCompletionWorkRequest(isd.ItemName, this.Proxy.Details.TagName);
                wels.Add(new ClientWorkElement(this, this.Proxy, closereq));
            }

            // An empty input gives an empty list.
            return wels;
        }

        /// <summary>
        /// Get the status of saveable items only.
        /// </summary>
        /// <returns>
        /// Channel sequence data. Structured channel and stereolink data.
        /// </returns>
        protected List<ProjectItemStatusData> UpdateItemsStatus()
        {
            // NoMergeRequests asks for status without merged requests, the same mode the copy path
            // uses.
            var sender = new ClientWorkElement(this, this.Proxy, new GetItemsStatusWorkRequest(this.Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
            // This runs at once and blocks, so the status is current when the caller builds its
            // commands.
            sender.Run();
            // Stereo link items are always left out, so callers only see items with their own
            // data.
            return sender.OutputData.OfType<ProjectItemStatusData>().Where(o => o.ItemType != ProjectItemType.StereoLink).ToList();
        }
        #endregion
    }
}
