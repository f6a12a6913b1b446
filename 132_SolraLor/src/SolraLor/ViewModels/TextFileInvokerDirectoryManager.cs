/*
 * Caches the local host ID, fetched from the network query service once when the class is first
 * used.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels {
    static class TextFileInvokerDirectoryManager {
        private static readonly HostID localHostId;
        /// <summary>
        /// If this service call throws, the type fails to initialize and every later access throws
        /// TypeInitializationException.
        /// </summary>
        static TextFileInvokerDirectoryManager()
        {
            localHostId = Imports.Instance.AccessService((INetQueryService o) => ((IQueriesDomains)o).GetLocalHostId());
        }

        internal static HostID LocalHostId {
            get { return localHostId; }
        }
    }
}
