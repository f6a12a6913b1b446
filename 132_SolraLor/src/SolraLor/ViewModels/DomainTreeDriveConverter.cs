/*
 * Caches the local host ID, queried once through the network query service when the type is
 * initialized, for use within the assembly.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace SolraLor.ViewModels
{
    internal static class DomainTreeDriveConverter
    {
        private static readonly HostID localHostId =
            PRIRORA.SolraLor.ViewModels.Imports.Instance.AccessService((INetQueryService service) => ((IQueriesDomains)service).GetLocalHostId());

        static DomainTreeDriveConverter()
        {
            // Field initializers run before this body, so the queried ID is already set here.
            PriroraAssert.Assert(LocalHostId != HostID.Default, "LocalHostId is HostID.Default");
        }

        internal static HostID LocalHostId { get { return localHostId; } }
    }
}
