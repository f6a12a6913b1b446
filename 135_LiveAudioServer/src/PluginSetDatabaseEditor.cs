/*
 * Precomputes, for each port, the set of local addresses used as its bridge VTL addresses. The
 * constructor turns the remote MADI connector indices into port numbers by adding one. It then
 * splits them into equal consecutive blocks, one block per regular of
 * AssignerRegularity.MADI_SYSTEMLET. Each block becomes a HashSet of addresses on the local host.
 * The indexer returns a set by zero-based index. For example, eight connectors numbered 0 to 7
 * become ports 1 to 8; if Max() returns 2, each port gets 4, and index 1 gets 5 to 8.
 */
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.DanteBulkIO;
using PRIRORA.DanteBulkIO.IO;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Linq;

namespace LiveAudioServer
{

    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))][PartCreationPolicy(CreationPolicy.Shared)]
    public class PluginSetDatabaseEditor : IProvidesBlacklightBridgeVtlAddresses
    {
        readonly int[]                                 localPortNumbers;
        readonly int localPortsPerHost;
        readonly HashSet<Address>[]            bridgeAddresses;

        public PluginSetDatabaseEditor()
        {
            this.localPortNumbers = AudioEngine.RemoteMadiConnectorIndices.Select(connectorIndex => connectorIndex + 1).ToArray();
            // Integer division, so any connectors left over after the even split belong to no
            // port.
            localPortsPerHost = localPortNumbers.Length / AssignerRegularity.MADI_SYSTEMLET.Max();

            this.bridgeAddresses = new HashSet<Address>[AssignerRegularity.MADI_SYSTEMLET.NumRegulars()];
            foreach (int blacklightPortNumber in AssignerRegularity.MADI_SYSTEMLET.AllRegulars())
            {
                this.bridgeAddresses[AssignerRegularity.MADI_SYSTEMLET.ToIndex(blacklightPortNumber)] = this.BuildBridgeAddresses(Singleton<LocalHostProviderManager>.Instance.LocalHostProvider, blacklightPortNumber);
            }
        }

        /// <summary>
        /// Takes the zero-based index produced by ToIndex, not a port number.
        /// </summary>
        public HashSet<Address> this[int index]
        {
            get { return this.bridgeAddresses[index]; }
        }

        /// <summary>
        /// Each port starts localPortsPerHost entries further along the list. Index 1 skips
        /// localPortsPerHost and then takes localPortsPerHost entries.
        /// </summary>
        HashSet<Address> BuildBridgeAddresses(IProvidesLocalHost localHostProvider, int portNumber)
        {
            // Each address combines the local host's HostID, the MADI_SYSTEMLET sub-host id and
            // the local port number, narrowed to ushort.
            return new HashSet<Address>(localPortNumbers
                .Skip((AssignerRegularity.MADI_SYSTEMLET.ToIndex(portNumber)) * localPortsPerHost)
                .Take(localPortsPerHost)
                .Select(localPortNumber => new Address(localHostProvider.LocalHost.Address.HostID, (ushort) AssignerRegularity.MADI_SYSTEMLET.ToSubHostId(), (ushort) localPortNumber)));
        }
    }
}
