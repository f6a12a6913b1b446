/*
 * Builds a single address from the local host ID and a fixed UDP port when the shared instance is
 * constructed, and returns that same address on every read.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteBulkIO;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesDanteVirtualTieLinesAddress))]
    sealed class DanteVirtualTieLinesAddressProvider : IProvidesDanteVirtualTieLinesAddress
    {
        /// <summary>
        /// Used as the port half of the returned address.
        /// </summary>
        const ushort EngineControlUdpPort = 22;

        readonly Address address;

        DanteVirtualTieLinesAddressProvider()
        {
            // The host ID is read once here, so later changes to the local host are not reflected
            // in the address.
            address = new Address(Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID, EngineControlUdpPort);
        }

        #region IProvidesDanteVirtualTieLinesAddress members

        public Address DanteVirtualTieLinesAddress
        {
            get { return address; }
        }

        #endregion
    }
}
