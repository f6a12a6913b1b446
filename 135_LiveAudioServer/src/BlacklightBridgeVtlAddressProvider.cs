/*
 * Builds a fixed set of VTL network addresses for each MadiBridge regular once, at construction,
 * and serves them by index. The constructor turns the remote MADI connector indices into 1-based
 * port numbers and splits them evenly across regulars. For each regular it calls
 * BuildVtlAddresses, which pairs a slice of those ports with the local host ID and the MadiBridge
 * sub-host ID. The local host is read only at that point, so later changes to it are not
 * reflected.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BlacklightBridgeVtlAddressProvider : IProvidesBlacklightBridgeVtlAddresses
    {
        private readonly HashSet<Address>[] vtlAddressesByRegular;
        private readonly int[] vtlPorts;
        private readonly int portsPerRegular;

        public BlacklightBridgeVtlAddressProvider()
        {
            // Connector indices are shifted by one, so connector 0 becomes port 1.
            vtlPorts = AudioEngine.RemoteMadiConnectorIndices.Select(index => index + 1).ToArray();
            // Integer division leaves any ports beyond an even split out of every set; for
            // example, 16 ports and a Max() of 2 give 8 per regular.
            portsPerRegular = vtlPorts.Length / AssignerRegularity.MadiBridge.Max();

            vtlAddressesByRegular = new HashSet<Address>[AssignerRegularity.MadiBridge.NumRegulars()];
            foreach (int regular in AssignerRegularity.MadiBridge.AllRegulars())
            {
                vtlAddressesByRegular[AssignerRegularity.MadiBridge.ToIndex(regular)] = BuildVtlAddresses(
                    Singleton<LocalHostProviderManager>.Instance.LocalHostProvider, regular);
            }
        }

        /// <summary>
        /// Get the Blacklight VTL addresses for the given Madi adapter index.
        /// </summary>
        /// <param name="index">Madi adapter to get Blacklight VTL addresses for.</param>
        public HashSet<Address> this[int index]
        {
            // The index is the array position produced by ToIndex, not the regular itself; an
            // out-of-range value throws IndexOutOfRangeException.
            get { return vtlAddressesByRegular[index]; }
        }

        /// <summary>
        /// Get the Blacklight VTL addresses for the given Madi adapter
        /// </summary>
        /// <param name="localHostProvider"></param>
        /// <param name="regular"></param>
        private HashSet<Address> BuildVtlAddresses(IProvidesLocalHost localHostProvider, int regular)
        {
            int regularIndex = AssignerRegularity.MadiBridge.ToIndex(regular);
            // Each slice starts eight ports per preceding index and holds portsPerRegular ports;
            // with 16 ports and 8 per regular, index 1 gets ports 9 to 16. The set drops duplicate
            // addresses.
            return new HashSet<Address>(vtlPorts.Skip(regularIndex * 8)
                .Take(portsPerRegular)
                .Select(port => new Address(localHostProvider.LocalHost.Address.HostID, (ushort) AssignerRegularity.MadiBridge.ToSubHostId(), (ushort) port)));
        }
    }
}
