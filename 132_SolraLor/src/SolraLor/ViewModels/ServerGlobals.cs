/*
 * Caches the local host's identifier, fetched once through the net query service on first use of
 * the class, and asserts that it is not the default value.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;
using Imports = PRIRORA.SolraLor.ViewModels.Imports;

namespace SolraLor.ViewModels
{
    static class ServerGlobals
    {
        private static readonly HostID localHostId;
        internal static HostID LocalHostId { get { return localHostId; } }
        static ServerGlobals()
        {
            // The static constructor runs before the first read of LocalHostId, so every caller
            // sees this same value.
            localHostId = Imports.Instance.AccessService<INetQueryService, HostID>(netQueryService => netQueryService.GetLocalHostId());
            PriroraAssert.Assert(LocalHostId != HostID.Default, "LocalHostId is HostID.Default");
        }
    }
}
