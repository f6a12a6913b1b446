/*
 * Resolves local-host TDM transmit and receive terminals for a given protocol and channel.
 * Exported as one shared instance, it searches the connection factories in the inherited
 * Components collection and picks the first whose protocol equals the requested one. It then asks
 * that factory for its local terminal with the matching signal flow; a protocol that no factory
 * supports raises ArgumentException.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.NetConfig;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.BulkIO
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILooksUpLocalHostTdmTerminals))]
    sealed class DeploymentTree : InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
    {

        public DeploymentTree()
        {
        }

        LocalHostTdmConnectionFactory FindBuilder(TdmCommunicationsProtocol protocol)
        {
            // Returns null when no factory matches; if several match, the first in Components
            // order wins.
            return this.Components.FirstOrDefault(delegate (LocalHostTdmConnectionFactory factory)
            {
                return factory.CommunicationsProtocol.Equals(protocol);
            });
        }

        Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int channel)
        {
            LocalHostTdmConnectionFactory localHostTdmConnectionFactory = this.FindBuilder(communicationsProtocol);
            if (localHostTdmConnectionFactory == null)
            {
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
            }

            // The int channel is narrowed to short, so callers must keep it within the short
            // range.
            return localHostTdmConnectionFactory.GetLocalTerminal((short)channel, SignalFlows.Tx);
        }

        Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int channel)
        {
            LocalHostTdmConnectionFactory localHostTdmConnectionFactory = this.FindBuilder(communicationsProtocol);
            if (localHostTdmConnectionFactory == null)
            {
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
            }

            return localHostTdmConnectionFactory.GetLocalTerminal((short)channel, SignalFlows.Rx);
        }
    }
}
