/*
 * Builds one set of network addresses for each Blacklight port when constructed, and returns them
 * later by port index. The connector numbers come from the audio engine's remote MADI connector
 * indices. They are split evenly across the ports, so each port owns a contiguous slice. Each
 * address joins the local host's host ID, the Blacklight port's sub-host ID and one connector
 * number.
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
	public class BitmapDesignerActivityService : IProvidesBlacklightBridgeVtlAddresses
	{
		private readonly HashSet<Address>[] addressesByPort;
		private readonly int[] connectorNumbers;
		private readonly int vtlsPerPort;

		[ImportingConstructor]
		public BitmapDesignerActivityService(IProvidesLocalHost localHostProvider)
		{
			PriroraAssert.Assert(localHostProvider != null);

			// Adding 1 turns each engine connector index into the connector number stored as the
			// last address part.
			connectorNumbers =
				(AudioEngine.RemoteMadiConnectorIndices.Select(index => index + 1).ToArray());
			// This is integer division: with 10 connectors and a maximum of 4, each port gets 2
			// connectors and the last 2 belong to no port.
			vtlsPerPort = connectorNumbers.Length / AssignerRegularityHelper.Max(AssignerRegularity.BlacklightPort);

			addressesByPort = new HashSet<Address>[AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightPort)];
			foreach (int portNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPort))
			{
				addressesByPort[AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPort, portNumber)] =
					BuildAddresses(localHostProvider, portNumber);
			}
		}

		/// <summary>
		/// The argument is the array index produced by ToIndex, not the port number.
		/// </summary>
		public HashSet<Address> this[int index]
		{
			get { return addressesByPort[index]; }
		}

		private HashSet<Address> BuildAddresses(IProvidesLocalHost localHostProvider, int portNumber)
		{
			// Example: with vtlsPerPort 2, port index 1 takes the connectors at positions 2 and 3.
			int portIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPort, portNumber);
			// The skip step and the take are both vtlsPerPort, so each port gets its own slice
			// of connectors. The HashSet removes duplicate
			// addresses.
			return new HashSet<Address>((IEnumerable<Address>)
				connectorNumbers.Skip(portIndex * vtlsPerPort).Take(vtlsPerPort).Select(
					connectorNumber => new Address(localHostProvider.LocalHost.Address.HostID,
						(ushort)SubHostIdAssignerRegularityExtensions.ToSubHostId(AssignerRegularity.BlacklightPort), (ushort)connectorNumber)));
		}
	}
}
