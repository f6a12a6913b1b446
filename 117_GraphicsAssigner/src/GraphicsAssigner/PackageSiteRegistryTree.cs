/*
 * Holds an EnableState fixed at construction, with two shared static instances for the urlList and
 * cancelInitialized states. The childUrl event has empty accessors, so subscribers are not stored
 * and no change notification is ever raised.
 */
using System;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using ConnectivityDiscovery;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class PackageSiteRegistryTree : DialogInfoRegistryTree
    {
        public static readonly PackageSiteRegistryTree urlList = new PackageSiteRegistryTree(PartitionInvokerRegistryTree.urlList);
        public static readonly PackageSiteRegistryTree cancelInitialized = new PackageSiteRegistryTree(PartitionInvokerRegistryTree.cancelInitialized);

        /// <summary>
        /// The setter is private and only called here, so the state given now is kept for the
        /// object's lifetime.
        /// </summary>
        public PackageSiteRegistryTree(PartitionInvokerRegistryTree state)
        {
            EnableState = state;
        }

        private PartitionInvokerRegistryTree enableState;
        public PartitionInvokerRegistryTree EnableState
        {
            get
            {
                return enableState;
            }
            private set{
                enableState = value;
            }
        }

        public event EventHandler childUrl
        {
            add
            {
            }
            remove
            {
            }
        }

    
    }
}
