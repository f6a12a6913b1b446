/*
 * Exports a shared IProvidesLocalHostName part whose base ClientSet is built from the name service
 * of the master connectivity discovery held by the global assigner.
 */
using System.ComponentModel.Composition;
using AudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
    /// <summary>
    ///     Provide the name of the local host as witnessed by the ConnectivityDiscovery.
    /// </summary>
    [Export (typeof (IProvidesLocalHostName))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    public sealed class ConnectivityDiscoveryHostNameProvider : ClientSet
    {
        [ImportingConstructor]
        private ConnectivityDiscoveryHostNameProvider() : base(LocalNameService)
        {
        }

        /// <summary>
        /// Casts Assigner.TheAssigner to EmulatorResolverRegistryTree, so an assigner of another
        /// type throws InvalidCastException; when MasterConnectivity is null, null is passed to the
        /// base constructor.
        /// </summary>
        private static ServerNameService LocalNameService
        {
            get
            {
                ConnectivityDiscovery.WindowSerializer connectivityDiscovery =
                    ((EmulatorResolverRegistryTree)Assigner.TheAssigner).MasterConnectivity;
                return connectivityDiscovery == null ? null : connectivityDiscovery.NameService;
            }
        }
    }
}
