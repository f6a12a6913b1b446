/*
 * Maps a TDM communications protocol and a host id to the local host's transmit or receive
 * terminal. Connection factories come from the imported Components, and the first factory whose
 * protocol equals the requested one is used. The part is shared, so one instance serves all
 * importers.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib.Platform.Composition;
namespace BulkIO
{
    [Export(typeof(ILooksUpLocalHostTdmTerminals))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LocalHostTdmTerminalLookup : InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
    {
        public LocalHostTdmTerminalLookup()
        {}

        private LocalHostTdmConnectionFactory FindFactory(TdmCommunicationsProtocol communicationsProtocol)
        {
            return Components.FirstOrDefault(factory => factory.CommunicationsProtocol.Equals(communicationsProtocol));
        }

        Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
        {
            var factory = this.FindFactory(communicationsProtocol);
            // An unmatched protocol is reported as an ArgumentException that names the parameter,
            // rather than by returning null.
            if (factory == null)
            {
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
            }

            // The two lookups differ only in the signal flow passed to the factory.
            return factory.GetLocalTerminal((short)hostId, SignalFlows.Tx);
        }

        Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
        {
            var factory = this.FindFactory(communicationsProtocol);
            if (factory == null)
            {
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
            }

            return factory.GetLocalTerminal((short)hostId, SignalFlows.Rx);
        }
    }
}
