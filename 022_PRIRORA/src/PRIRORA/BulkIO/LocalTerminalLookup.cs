/*
 * Looks up the local host's TDM transmit or receive terminal for a protocol and index. It
 * delegates to the first imported LocalHostTdmConnectionFactory whose CommunicationsProtocol
 * equals the one requested. The shared creation policy makes the container hand out a single
 * instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.BulkIO
{
	[Export(typeof(ILooksUpLocalHostTdmTerminals))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class LocalTerminalLookup : InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
	{

		private LocalHostTdmConnectionFactory GetTdmConnectionFactory(TdmCommunicationsProtocol communicationsProtocol)
		{
			// Returns null when no factory matches. If several match, the first one in Components
			// order wins.
			return Components.FirstOrDefault(component => component.CommunicationsProtocol.Equals(communicationsProtocol));
		}

		Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int index)
		{
			var tdmConnectionFactory = GetTdmConnectionFactory(communicationsProtocol);

			if (tdmConnectionFactory == null)
			{
				throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
			}

			// The int index is narrowed to short before the factory call. The receive lookup below
			// differs only in passing SignalFlows.Receive.
			return tdmConnectionFactory.GetLocalTerminal((short) index, SignalFlows.Transmit);
		}

		Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int index)
		{
			var tdmConnectionFactory = GetTdmConnectionFactory(communicationsProtocol);

			if (tdmConnectionFactory == null)
			{
				throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
			}

			return tdmConnectionFactory.GetLocalTerminal((short) index, SignalFlows.Receive);
		}
	}
}
