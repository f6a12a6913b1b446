using PRIRORA.SolraLor.AllowedDevices;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Validation;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The process's shared SolraLor core components.
    /// </summary>
    public static class CoreComponentsImporter
    {
        private static readonly SnapshotValidator snapshotValidator = new SnapshotValidator();

        /// <summary>
        /// The validator the domains of snapshots are checked by.
        /// </summary>
        public static SnapshotValidator SnapshotValidator
        {
            get { return snapshotValidator; }
        }

        /// <summary>
        /// Makes the node's core components (its <see cref="NetManager"/>), which the members below
        /// hand out; the start calls it before it uses them. The local host the start registered with
        /// <see cref="LocalHostProviderManager"/> beforehand is registered among the node's domains, where
        /// its sub-hosts are looked up: it takes the place of the node's own local host (its id and the domains under it), so the
        /// node's domains and its local id name one host.
        /// </summary>
        public static void Initialise()
        {
            _ = NetManager.Instance;
            IProvidesLocalHost localHostProvider = PRIRORA.UtilsLib.Singleton<LocalHostProviderManager>.Instance.LocalHostProvider;
            if (localHostProvider != null)
                NetManager.Instance.Domains.ReplaceHost(localHostProvider.LocalHost, NetManager.Instance.LocalId);
        }

        /// <summary>
        /// The node's allowed devices list (its <see cref="NetManager"/>'s).
        /// </summary>
        public static AllowedDevicesDatabase AllowedDevicesDatabase
        {
            get { return NetManager.Instance.AllowedDevicesDatabase; }
        }

        /// <summary>
        /// The node's domains manager (its <see cref="NetManager"/>'s).
        /// </summary>
        public static DomainsManager DomainsManager
        {
            get { return NetManager.Instance.Domains; }
        }

        /// <summary>
        /// The node's global tags (its <see cref="NetManager"/>'s).
        /// </summary>
        public static GlobalTagsRegistry GlobalTagsRegistry
        {
            get { return NetManager.Instance.GlobalTagsRegistry; }
        }

        /// <summary>
        /// The node's connections manager (its <see cref="NetManager"/>'s).
        /// </summary>
        public static ConnectionsManager ConnectionsManager
        {
            get { return NetManager.Instance.Connections; }
        }
    }
}
