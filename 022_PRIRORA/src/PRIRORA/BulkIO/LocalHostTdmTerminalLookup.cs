/*
 * Resolves TDM terminals on the local host for a given communications protocol. The base class
 * imports the available LocalHostTdmConnectionFactory components. Each lookup picks the factory
 * whose protocol equals the requested one and asks it for the transmit-side or receive-side
 * terminal of the given host. The part is shared, so all importers get one instance.
 */
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.BulkIO
{
	/// <summary>
    /// Builds terminals targeting port on local host
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ILooksUpLocalHostTdmTerminals))]
	sealed class LocalHostTdmTerminalLookup : InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
    {
        public LocalHostTdmTerminalLookup()
		{
		}

        private LocalHostTdmConnectionFactory FindFactory(TdmCommunicationsProtocol communicationsProtocol)
        {
            // The first matching factory wins if several match. Null means no factory supports the
            // protocol.
            return Components.FirstOrDefault(candidate => candidate.CommunicationsProtocol.Equals(communicationsProtocol));
        }

        Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
		{
            var factory = FindFactory(communicationsProtocol);
            if (factory == null)
            {               
                // Both lookups throw this ArgumentException, naming the parameter, when no factory
                // matches.
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
            }
            // The host id is cast to short, so it must fit that range to name the intended host.
            return factory.GetLocalTerminal((short)hostId, SignalFlows.Transmit);
		}

		Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
		{
            var factory = FindFactory(communicationsProtocol);
            if (factory == null)
            {               
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
            }
            // This mirrors GetTxTerminal, differing only in the signal flow passed to the factory.
            return factory.GetLocalTerminal((short)hostId, SignalFlows.Receive);
		}
	}
}
