/*
 * Precomputes, for each device, a set of addresses on the local host, one for each remote MADI
 * connector in that device's share, and serves them through the indexer. Connector numbers are the
 * engine's connector indices plus one, split into equal consecutive blocks per device.
 */
namespace LiveAudioServer
{
	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.AudioEngineLib;
	using PRIRORA.ConsoleIO;
	using PRIRORA.DanteBulkIO;
	using PRIRORA.SolraLor;
	using PRIRORA.NetworkTypes;
	using PRIRORA.UtilsLib;

	using ComponentModelExport =
		System.ComponentModel.Composition.ExportAttribute;
	using ComponentCreationPolicy =
		System.ComponentModel.Composition.CreationPolicy;
	using MefPartCreationPolicy =
		System.ComponentModel.Composition.PartCreationPolicyAttribute;

	[MefPartCreationPolicy(ComponentCreationPolicy.Shared)]
	[ComponentModelExport(typeof(IProvidesBlacklightBridgeVtlAddresses))]
	public class TemplateLayoutDriveConverter : IProvidesBlacklightBridgeVtlAddresses
	{
		private readonly HashSet<Address>[] vtlAddresses;
		private readonly int[] connectorNumbers;
		private readonly int connectorsPerDevice;


		public TemplateLayoutDriveConverter()
		{
			connectorNumbers =
				AudioEngine.RemoteMadiConnectorIndices.Select(connectorIndex => connectorIndex + 1).ToArray();

			// Integer division drops any remainder. For example, 8 connectors with a Max of 2
			// gives 4 per device, while 9 connectors would still give 4 and leave the last one
			// unused.
			connectorsPerDevice = connectorNumbers.Length / AssignerRegularityHelper.Max(AssignerRegularity.Device);
			vtlAddresses = new HashSet<Address>[AssignerRegularityHelper.NumRegulars(AssignerRegularity.Device)];

			foreach (int deviceNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Device))
			{
				vtlAddresses[AssignerRegularityHelper.ToIndex(AssignerRegularity.Device, deviceNumber)] =
				GetVtlAddresses(
					Singleton <LocalHostProviderManager>.Instance.LocalHostProvider,
					deviceNumber);
			}
		}


		/// <summary>
		/// The index is the zero-based device index produced by ToIndex, not the regular device
		/// number.
		/// </summary>
		public HashSet<Address> this[int index]
		{
			get
			{
				return vtlAddresses[index];
			}
		}


		private HashSet<Address> GetVtlAddresses(IProvidesLocalHost localHostProvider, int deviceNumber)
		{
			// Device index k takes the connector numbers at positions k·per through k·per+per−1;
			// with 4 per device, index 1 gets positions 4 to 7. Each address combines the local
			// host ID, the Device sub-host ID and the connector number.
			return new HashSet<Address>(
				connectorNumbers.Skip(
					AssignerRegularityHelper.ToIndex(AssignerRegularity.Device, deviceNumber) * connectorsPerDevice).Take(connectorsPerDevice).Select(connectorNumber
					=> new Address(localHostProvider.LocalHost.Address.HostID, (ushort)AssignerRegularity.Device.ToSubHostId(), (ushort)connectorNumber)));
		}
	}
}
