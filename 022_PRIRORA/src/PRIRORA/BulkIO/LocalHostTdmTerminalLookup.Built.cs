/*
 * Finds the local host's transmit or receive terminal for a TDM protocol and host id, as one
 * shared exported instance. It searches the imported connection factories in base.Components for
 * the first whose protocol equals the requested one, and that factory supplies the terminal.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.BulkIO
{
	[Export(typeof(ILooksUpLocalHostTdmTerminals))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class LocalHostTdmTerminalLookup : InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
	{
		public						LocalHostTdmTerminalLookup()
		{
		}
		private LocalHostTdmConnectionFactory FindConnectionFactory(TdmCommunicationsProtocol communicationsProtocol)
		{
			// Returns null when no factory matches, and both lookups turn that into an
			// ArgumentException.
			return base.Components.FirstOrDefault((LocalHostTdmConnectionFactory factory) => factory.CommunicationsProtocol.Equals((CommunicationsProtocol) communicationsProtocol));
		}
		Terminal						ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
		{
			LocalHostTdmConnectionFactory factory = this.FindConnectionFactory(communicationsProtocol);
			if (factory == null)
				throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
			// The host id is narrowed to Int16; outside a checked context a value such as 40000
			// wraps to -25536.
			return factory.GetLocalTerminal((Int16) hostId, SignalFlows.Transmit);
		}
		Terminal						ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
		{
			LocalHostTdmConnectionFactory factory = this.FindConnectionFactory(communicationsProtocol);
			if (factory == null)
				throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
			return factory.GetLocalTerminal((Int16) hostId, SignalFlows.Receive);
		}
	}
}
