/*
 * Precomputes, for each F8 regular blacklight port, a set of local bridge VTL addresses. Each
 * address is built from the local host ID, the F8 sub-host ID and a one-based remote MADI
 * connector index. The sets are stored by zero-based port index and read through the indexer.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))]
    public class ProvidesBlacklightBridgeVtlAddresses : IProvidesBlacklightBridgeVtlAddresses
    {
        public ProvidesBlacklightBridgeVtlAddresses()
        {
            m_madiIndices = AudioEngine.RemoteMadiConnectorIndices.Select(i => i + 1).ToArray();
            // Integer division drops any remainder; for example, 17 connector indices over a
            // maximum of 2 gives 8 per port.
            m_numVtlsPerBlacklightPort = m_madiIndices.Length / AssignerRegularityHelper.Max(AssignerRegularity.F8);

            m_sortedAddresses = new HashSet<Address>[AssignerRegularityHelper.NumRegulars(AssignerRegularity.F8)];
            foreach (var bridgePortNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.F8))
            {
                m_sortedAddresses[AssignerRegularityHelper.ToIndex(AssignerRegularity.F8, bridgePortNumber)] =
                    RebuildPath(LocalHostProviderManager.Instance.LocalHostProvider, bridgePortNumber);
            }
        }

        /// <summary>
        /// The index is the zero-based slot produced by ToIndex, not the port number.
        /// </summary>
        public HashSet<Address> this[int index] => m_sortedAddresses[index];

        #region Implementation

        private HashSet<Address> RebuildPath(IProvidesLocalHost providesLocalHost, int blacklightPortNumber)
        {
            var madiConnectorIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.F8, blacklightPortNumber);
            // Skips 8 indices for each earlier port, then takes m_numVtlsPerBlacklightPort. For
            // example, with 16 indices and 8 per port, index 1 yields connector indices 9 to 16.
            return new HashSet<Address>(m_madiIndices
                .Skip(madiConnectorIndex * 8)
                .Take(m_numVtlsPerBlacklightPort)
                .Select(i => new Address(
                    providesLocalHost.LocalHost.Address.HostID,
                    (ushort)SubHostIdAssignerRegularityExtensions.ToSubHostId(AssignerRegularity.F8),
                    (ushort)i)));
        }

        private readonly HashSet<Address>[] m_sortedAddresses;
        private readonly int[] m_madiIndices;
        private readonly int m_numVtlsPerBlacklightPort;

        #endregion // Implementation
    }
}
