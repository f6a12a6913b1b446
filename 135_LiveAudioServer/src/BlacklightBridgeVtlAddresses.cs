/*
 * Builds, once at construction, the set of network addresses for each Blacklight port's VTLs, with
 * one address per remote MADI connector assigned to that port. Each address combines the local
 * host ID, the Blacklight port regularity's sub-host ID and a one-based connector number. The sets
 * are stored by zero-based port index and read through the indexer.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.Blacklight;
    using PRIRORA.BlacklightIIBridge.DualDomain;
    using PRIRORA.ConsoleIO;
    using PRIRORA.DanteBulkIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))]
    public class BlacklightBridgeVtlAddresses : IProvidesBlacklightBridgeVtlAddresses
    {
        private readonly HashSet<Address>[] addressesByPortIndex;

        private readonly int[] madiConnectorNumbers;
        private readonly int connectorsPerPort;

        public BlacklightBridgeVtlAddresses()
        {
            // Engine indices are zero-based; adding one gives the connector numbers used in the
            // addresses.
            madiConnectorNumbers = AudioEngine.RemoteMadiConnectorIndices
                .Select(connectorIndex => connectorIndex + 1)
                .ToArray();

            // Integer division of the connector count by the highest port number; for example, 16
            // connectors and a highest port of 2 give 8 per port.
            connectorsPerPort = madiConnectorNumbers.Length / AssignerRegularityHelper.Max(BlacklightPortDriver.BlacklightPortRegularity);

            addressesByPortIndex = new HashSet<Address>[AssignerRegularityHelper.NumRegulars(BlacklightPortDriver.BlacklightPortRegularity)];
            foreach (int port in AssignerRegularityHelper.AllRegulars(BlacklightPortDriver.BlacklightPortRegularity))
            {
                addressesByPortIndex[AssignerRegularityHelper.ToIndex(BlacklightPortDriver.BlacklightPortRegularity, port)] = BuildAddresses(
                    Singleton<LocalHostProviderManager>.Instance.LocalHostProvider,
                    port);
            }
        }

        /// <summary>
        /// Indexed by the zero-based port index from ToIndex, not by port number.
        /// </summary>
        public HashSet<Address> this[int index] => addressesByPortIndex[index];

        private HashSet<Address> BuildAddresses(
            IProvidesLocalHost localHostProvider,
            int portNumber)
        {
            int index = AssignerRegularityHelper.ToIndex(BlacklightPortDriver.BlacklightPortRegularity, portNumber);

            // Skips index times 8 numbers, then takes connectorsPerPort of them; for example,
            // index 1 with 8 per port takes the ninth to sixteenth numbers. The HashSet drops any
            // duplicate address.
            return new HashSet<Address>(
                madiConnectorNumbers.Skip(index * 8).Take(connectorsPerPort)
                    .Select(connectorNumber => new Address(
                        localHostProvider.LocalHost.Address.HostID,
                        (ushort) BlacklightPortDriver.BlacklightPortRegularity.ToSubHostId(),
                        (ushort) connectorNumber)));
        }
    }
}
