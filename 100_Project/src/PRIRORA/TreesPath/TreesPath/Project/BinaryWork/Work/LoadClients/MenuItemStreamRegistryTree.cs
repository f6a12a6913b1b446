namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.LoadClients
{
    using System.Collections.Generic;
    using System.Linq;

    using Prirora.TreesPath.TreesPath.Project.ProjectLib;

    /// <summary>
    /// A work service to clear clients.
    /// </summary>
    internal class MenuItemStreamRegistryTree : ActionTreeRegistryTree
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemStreamRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">
        /// The parent work element.
        /// </param>
        /// <param name="cancelInitialized">
        /// A description for this work service.
        /// </param>
        /// <param name="parentVersion">
        /// The proxy client to be cleared.
        /// </param>
        public MenuItemStreamRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized, DeviceEventArgsRegistryTree parentVersion)
            : base(urlList, cancelInitialized, parentVersion)
        {
        }

        /// <summary>
        /// A method that completes settings on the clients' metadata
        /// and performs listed safe shutdowns.
        /// </summary>
        protected override void UncheckReference()
        {
            // The shutdown elements are built fresh on every run, so each run reflects the items
            // running at that moment rather than a list captured at construction.
            var urlList = this.CleanAddin();

            foreach (var l in urlList)
            {
                // Each shutdown runs to completion before the next one starts, in the order set by
                // CleanAddin.
                l.OrderIcon();

                // One feedback entry is recorded per shutdown element, so the feedback count
                // matches the number of running items found.
                this.FeedbackData.Add(new WorkElementStringData() { StringData = l.RebuildToolbar.UserDescription });
            }
        }

        /// <summary>
        /// A method that creates <see cref="WorkElement"/> objects that are then executed
        /// to perform safe-shutdowns after killing the clients.
        /// </summary>
        private IEnumerable<MenuItemQueueRegistryTree> CleanAddin()
        {
            List<MenuItemQueueRegistryTree> urlList = new List<MenuItemQueueRegistryTree>();

            // get list of user's actually running apps
            var cancelInitialized = this.UpdateAssembly();

            // The running-item list is reversed before shutdown elements are made, so items are
            // shut down in the opposite order to the one UpdateAssembly returns.
            cancelInitialized.Reverse();

            // create safe shutdown WorkElements for those apps
            urlList.AddRange(this.CleanOptions(cancelInitialized));
            return urlList;
        }

        /// <summary>
        /// Iterates through <see cref="ProjectItemStatusData"/> objects and calls
        /// <see cref="DisableDisk"/> to generate <see cref="SafeShutdownWorkRequest"/>
        /// </summary>
        /// <param name="urlList">
        /// List of status data objects to create safe shutdown <see cref="WorkElement"/>
        /// objects for.
        /// </param>
        /// <returns>
        /// List of safe shutdown <see cref="WorkElement"/> objects.
        /// </returns>
        private IEnumerable<ImageSettingsRegistryTree> CleanOptions(IEnumerable<ProjectItemStatusData> urlList)
        {
            // ToList forces every element to be built here, so the caller gets a fixed list and
            // DisableDisk is not re-run on each enumeration.
            return (from status in urlList select this.DisableDisk(status)).ToList();
        }

        /// <summary>
        /// Creates safe shutdown <see cref="WorkElement"/> from
        /// a <see cref="ProjectItemStatusData"/> object.
        /// </summary>
        /// <param name="urlList">
        /// Data structure containing data about the process to shutdown.
        /// </param>
        /// <returns>
        /// A <see cref="WorkElement"/> set to perform safeShutdown.
        /// </returns>
        private ImageSettingsRegistryTree DisableDisk(ProjectItemStatusData urlList)
        {
            // The element is tagged with the proxy's TagName so the shutdown request is tied to
            // this client, and ItemName appears in the description for tracing.
            return
                new ImageSettingsRegistryTree(
                    this,
                    "Safe shutdown item " + urlList.ItemName,
                    this.Proxy,
                    new SafeShutdownWorkRequest(urlList.ItemName, this.Proxy.Details.TagName));
        }
    }
}
