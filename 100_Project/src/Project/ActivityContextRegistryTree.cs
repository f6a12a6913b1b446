using System.IO;
using PRIRORA.RalneRen;


namespace Project
{
    /// <summary>
    /// Deletes the local data folder named after the proxy's tag name, with all its contents.
    /// </summary>
    class ActivityContextRegistryTree : MenuItemQueueRegistryTree
    {
        private readonly DeviceEventArgsRegistryTree clientProxy;

        /// <summary>
        ///  ctor
        /// </summary>
        /// <param name="urlList">this WEs parent</param>
        /// <param name="cancelInitialized">msg to add on the status bar</param>
        /// <param name="parentVersion">proxy to remove</param>
        public ActivityContextRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized, DeviceEventArgsRegistryTree parentVersion)
            : base(urlList, cancelInitialized)
        {
            clientProxy = parentVersion;
        }

        /// <summary>
        /// the real deal...
        /// </summary>
        protected override void UncheckReference()
        {
            var path = Path.Combine(Utils.PaneTokenStubLoader.DetachDrive, clientProxy.Details.TagName);
            // A missing folder is not an error; nothing is done.
            if(Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }

}
