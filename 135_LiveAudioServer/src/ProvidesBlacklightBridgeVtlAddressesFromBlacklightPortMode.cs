/*
 * Works out, once at construction, the set of local addresses used as virtual tie lines for each
 * Blacklight port and serves them through an indexer. The remote MADI connector indices from the
 * audio engine are shifted up by one and split into equal runs, one run per port. Each connector
 * in a run becomes an address made of the local host ID, the Blacklight port sub-host ID and the
 * connector number.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once UnusedMember.Global : MEF
    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))]
    // ReSharper disable once UnusedMember.Global : MEF
    public class ProvidesBlacklightBridgeVtlAddressesFromBlacklightPortMode
        : IProvidesBlacklightBridgeVtlAddresses
    {
        // Constructor marked for import by MEF.
        // ReSharper disable once UnusedMember.Global : MEF
        public ProvidesBlacklightBridgeVtlAddressesFromBlacklightPortMode()
        {
            m_remoteMadiConnectorIndices = AudioEngine.RemoteMadiConnectorIndices
                                                      .Select(v => v + 1).ToArray();

            // Integer division, so a remainder is dropped; for example, 18 indices over a maximum
            // of 2 ports gives 9 per port, and 17 would give 8.
            m_connectorsPerBlacklightPort = m_remoteMadiConnectorIndices.Length/
                                 AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPort);
            // Slots are addressed by ToIndex, not by port number, which is why the indexer takes
            // an index.
            m_blacklightPortToVtlAddressMap = new HashSet<Address>[
                AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightPort)];
            foreach (int blacklightPortNumber in
                AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPort))
            {
                int index = AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPort, blacklightPortNumber);

                m_blacklightPortToVtlAddressMap[index] =
                    BuildVtlAddresses(
                        PRIRORA.UtilsLib.Singleton<PRIRORA.SolraLor.LocalHostProviderManager>
                        .Instance.LocalHostProvider,
                        blacklightPortNumber);
            }
        }

        /// <summary>
        /// Built already in constructor.
        /// </summary>
        public HashSet<Address> this[int index]
        {
            get { return m_blacklightPortToVtlAddressMap[index]; }
        }

        private HashSet<Address> BuildVtlAddresses(IProvidesLocalHost providesLocalHost, int blacklightPortNumber)
        {
            int index = AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPort, blacklightPortNumber);

            // The start of each run is index times 8, while its length is
            // m_connectorsPerBlacklightPort; for example, index 1 with 8 per port takes shifted
            // entries 8 to 15. The HashSet drops any duplicate addresses.
            return new HashSet<Address>(
                from connectorIndex in m_remoteMadiConnectorIndices.Skip(index*8)
                                                                   .Take(m_connectorsPerBlacklightPort)
                select new Address(providesLocalHost.LocalHost.Address.HostID,
                                   (ushort) AssignerRegularity.BlacklightPort.ToSubHostId(),
                                   (ushort) connectorIndex));
        }

        private readonly HashSet<Address>[] m_blacklightPortToVtlAddressMap;
        private readonly int[] m_remoteMadiConnectorIndices;
        private readonly int m_connectorsPerBlacklightPort;
    }
}
