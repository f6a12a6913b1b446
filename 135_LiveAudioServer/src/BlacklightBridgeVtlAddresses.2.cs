/*
 * Works out, once at construction, a set of network addresses for each Blacklight port. Each
 * address combines the local host ID, the Blacklight sub-host ID and a 1-based remote MADI
 * connector number. The sets are stored by zero-based port index and read through the indexer.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BlacklightBridgeVtlAddresses : IProvidesBlacklightBridgeVtlAddresses
    {
        public BlacklightBridgeVtlAddresses()
        {
            // The audio engine gives zero-based connector indices; adding 1 turns them into the
            // connector numbers used in the addresses.
            connectorNumbers = AudioEngine.RemoteMadiConnectorIndices.Select(index => index + 1).ToArray();
            // Integer division spreads the connectors evenly over the ports; for example, 16
            // connectors and a maximum of 2 give 8 per port.
            connectorsPerPort = connectorNumbers.Length / AssignerRegularityHelper.Max(AssignerRegularity.Blacklight);

            addressesByPort = new HashSet<Address>[AssignerRegularityHelper.NumRegulars(AssignerRegularity.Blacklight)];
            foreach (var portNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Blacklight))
            {
                addressesByPort[AssignerRegularityHelper.ToIndex(AssignerRegularity.Blacklight, portNumber)] = CreateAddresses(Singleton<LocalHostProviderManager>.Instance.LocalHostProvider, portNumber);
            }
        }

        /// <summary>
        /// The index is the zero-based position from ToIndex, not the port number itself.
        /// </summary>
        public HashSet<Address> this[int index] { get { return addressesByPort[index]; } }

        private HashSet<Address> CreateAddresses(IProvidesLocalHost localHostProvider, int portNumber)
        {
            int offset = AssignerRegularityHelper.ToIndex(AssignerRegularity.Blacklight, portNumber);
            // The start is the port index times a fixed 8, so index 1 begins at the ninth
            // connector number. Take then keeps connectorsPerPort numbers from there.
            return new HashSet<Address>(this.connectorNumbers.Skip(offset * 8).Take(connectorsPerPort).Select(connector =>
                new Address(localHostProvider.LocalHost.Address.HostID, (ushort)AssignerRegularity.Blacklight.ToSubHostId(), (ushort)connector)));
        }

        private readonly HashSet<Address>[] addressesByPort;

        private readonly int[] connectorNumbers;
        private readonly int connectorsPerPort;
    }
}
