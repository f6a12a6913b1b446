/*
 * Precomputes, for each MadiMadiPrimary regular, the set of local-host addresses of its VTL
 * processor channels, and serves those sets by regular index.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BlacklightBridgeVtlAddressProvider : IProvidesBlacklightBridgeVtlAddresses
    {
        private readonly HashSet<Address>[] _vtlAddressSets;
        private readonly int[] _ddrVtlProcessorChannels;
        private readonly int _remoteVtlsPerAssignerRegularity;

        public BlacklightBridgeVtlAddressProvider()
        {
            // Connector indices are shifted by one, so indices 0 to 15 become channels 1 to 16.
            _ddrVtlProcessorChannels
                = AudioEngine.RemoteMadiConnectorIndices.Select(num => num + 1).ToArray();

            // This is integer division: 16 channels with a Max of 2 give 8 channels per regular,
            // and any remainder is dropped.
            _remoteVtlsPerAssignerRegularity
                = _ddrVtlProcessorChannels.Length / AssignerRegularity.MadiMadiPrimary.Max();

            _vtlAddressSets = new HashSet<Address>[AssignerRegularity.MadiMadiPrimary.NumRegulars()];

            foreach (int regular in AssignerRegularity.MadiMadiPrimary.AllRegulars())
            {
                _vtlAddressSets[AssignerRegularity.MadiMadiPrimary.ToIndex(regular)] 
                    = MakeVTLAddressSet(Singleton<LocalHostProviderManager>.Instance.LocalHostProvider, regular);
            }
        }

        /// <summary>
        /// Indexed by the position from ToIndex, not by the regular number itself.
        /// </summary>
        public HashSet<Address> this[int index] => _vtlAddressSets[index];

        private HashSet<Address> MakeVTLAddressSet(IProvidesLocalHost localHostProvider, int assignerRegularity)
        {
            int madiIndex = AssignerRegularity.MadiMadiPrimary.ToIndex(assignerRegularity);
            return new HashSet<Address>(
                _ddrVtlProcessorChannels.Skip(madiIndex * 8)
                    .Take(_remoteVtlsPerAssignerRegularity)
                    .Select(num => new Address(
                        localHostProvider.LocalHost.Address.HostID,
                        (ushort)AssignerRegularity.MadiMadiPrimary.ToSubHostId(),
                        (ushort)num)));
        }
    }
}
