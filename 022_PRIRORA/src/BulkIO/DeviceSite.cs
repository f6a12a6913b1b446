/*
 * Looks up local-host TDM terminals as a shared MEF part, so one instance serves every importer.
 * Both interface methods first choose, through GetFactory, the connection factory whose protocol
 * equals the one requested. They throw ArgumentException when no factory matches, and otherwise
 * ask that factory for the local terminal of the host. The Tx method and the Rx method differ only
 * in the signal flow they request.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib;

namespace BulkIO
{
    [Export(typeof(ILooksUpLocalHostTdmTerminals))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceSite
        : NodeStreamStubLoader<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
    {
        public DeviceSite()
        {
        }

        Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(
            PRIRORA.BulkIO.TdmCommunicationsProtocol communicationsProtocol,
            int hostId)
        {
            var factory = GetFactory(communicationsProtocol);
            if (factory == null)
                throw new ArgumentException("Unsupported protocol", nameof(communicationsProtocol));
            // The cast narrows hostId to short, which is the type the factory takes.
            return factory.GetLocalTerminal((short)hostId, SignalFlows.Tx);
        }

        Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(
            PRIRORA.BulkIO.TdmCommunicationsProtocol communicationsProtocol,
            int hostId)
        {
            var factory = GetFactory(communicationsProtocol);
            if (factory == null)
                throw new ArgumentException("Unsupported protocol", nameof(communicationsProtocol));
            return factory.GetLocalTerminal((short)hostId, SignalFlows.Rx);
        }

        /// <summary>
        /// Returns the first factory in the base class's JoinAndTestStream whose protocol is equal
        /// by Equals, or null when none matches.
        /// </summary>
        private LocalHostTdmConnectionFactory GetFactory(TdmCommunicationsProtocol protocol) =>
            JoinAndTestStream.FirstOrDefault(factory => factory.CommunicationsProtocol.Equals(protocol));
    }
}
