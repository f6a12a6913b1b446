/*
 * Builds one set of network addresses for each bridge-indexed regular when the object is
 * constructed, then serves those sets by index. The audio engine's remote MADI connector indices
 * are made one-based and split into equal, consecutive blocks, one block per port. Each connector
 * in a block becomes an address on the local host's ID under the bridge sub-host ID. Nothing is
 * recomputed after construction.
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
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IProvidesBlacklightBridgeVtlAddresses))]
	public class CommandStreamEditorSerializer : IProvidesBlacklightBridgeVtlAddresses
	{
		private readonly HashSet<Address>[] _vtlAddresses;
		private readonly int[] _connectorNumbers;
		private readonly int _connectorsPerPort;

		public CommandStreamEditorSerializer()
		{
			// Adding one turns zero-based indices into connector numbers, so indices 0, 1, 2
			// become connectors 1, 2, 3.
			_connectorNumbers = AudioEngine.RemoteMadiConnectorIndices.Select(
				r => r + 1).ToArray();
			// Integer division drops any remainder; for example, 10 connectors split 4 ways gives
			// 2 per port.
			_connectorsPerPort = _connectorNumbers.Length / AssignerRegularityHelper.Max(
				AssignerRegularity.BridgeIndex);
			_vtlAddresses = new HashSet<Address>[AssignerRegularityHelper.NumRegulars(
						AssignerRegularity.BridgeIndex)];

			foreach ( int bridgeRegularChannel in
				AssignerRegularityHelper.AllRegulars(
					AssignerRegularity.BridgeIndex) )
			{
				// The slot is chosen with ToIndex, so the array position matches the index that
				// the indexer and CreateVtlAddresses use for the same regular.
				_vtlAddresses[
					AssignerRegularityHelper.ToIndex(
						AssignerRegularity.BridgeIndex, bridgeRegularChannel)] =
					CreateVtlAddresses(
						Singleton<LocalHostProviderManager>.Instance.LocalHostProvider,
						bridgeRegularChannel);
			}
		}

		public HashSet<Address> this[int index] => _vtlAddresses[index];

		/// <summary>Builds the virtual tie line addresses for this Blacklight port.</summary>
		private HashSet<Address> CreateVtlAddresses(IProvidesLocalHost localHostProvider, int bridgeRegularChannel)
		{
			// The skip and the take both use the computed per-port count, so each port gets
			// its own consecutive range of connectors.
			int pairIndex = AssignerRegularityHelper.ToIndex(
				AssignerRegularity.BridgeIndex, bridgeRegularChannel);
			// With 4 connectors per port and pairIndex 1, the query skips 4 numbers and takes the
			// next 4, so it yields connectors 5 to 8.
			return new HashSet<Address>(_connectorNumbers
				.Skip(pairIndex * _connectorsPerPort)
				.Take(_connectorsPerPort)
				.Select(connectorNumber => new Address(
					localHostProvider.LocalHost.Address.HostID,
					(ushort)AssignerRegularity.BridgeIndex.ToSubHostId(),
						(ushort)connectorNumber)));
		}
	}
}
