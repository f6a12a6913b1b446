/*
 * Exported shared provider of the virtual tie-lines address. The Address is built once at
 * construction from the local host's HostID paired with 22, so every reader gets the same instance
 * and the value is not recomputed afterwards.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesDanteVirtualTieLinesAddress))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PathProviderGroupAttribute : IProvidesDanteVirtualTieLinesAddress
    {
        private readonly Address virtualTieLinesAddress;

        private PathProviderGroupAttribute()
        {
            virtualTieLinesAddress = new Address(
                Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID,
                22);
        }

        public Address DanteVirtualTieLinesAddress { get { return virtualTieLinesAddress; } }
    }
}
