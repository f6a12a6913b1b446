using System.Collections.Generic;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// Group of work items to safely save a system
    /// </summary>
    public class DeviceDesignerRegistryTree : MenuItemQueueRegistryTree
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="urlList">Parent WQ for this WE</param>
        /// <param name="cancelInitialized">A constant message as to what this instance does. Not too wordy!</param>
        /// <param name="parentVersion">List of proxies to shutdown</param>
        public DeviceDesignerRegistryTree(int urlList, string cancelInitialized, IEnumerable<DeviceEventArgsRegistryTree> parentVersion)
            : base(urlList, cancelInitialized)
        {
            // Each child element registers itself with this parent through its constructor, so the
            // created object is not kept.
            foreach (var proxy in parentVersion)
            {
                new MenuItemStreamRegistryTree(this, "Safe shutdown proxy client " + proxy.Details, proxy);
            }
        }

        protected override void UncheckReference()
        {
            // Children run in the order they were created, so proxies are shut down one at a time.
            foreach (var item in GenerateReference)
            {
                item.OrderIcon();
            }
        }
    }
}
