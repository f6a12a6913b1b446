/*
 * Provides transmit and receive terminals for a TDM protocol and device index. It picks the first
 * connection factory in the base class's Components whose protocol equals the requested one and
 * asks that factory for the local terminal with the TX or RX signal flow. Being a shared export,
 * one instance serves every importer of ILooksUpLocalHostTdmTerminals.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Platform.Composition;

#endregion

namespace BulkIO
{
    /// <summary>
    /// Used for discovering terminals associated with local host related to TDM, for the local host.
    /// </summary>
    [Export(typeof(ILooksUpLocalHostTdmTerminals))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FormTable : InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
    {
        #region Methods

        private LocalHostTdmConnectionFactory ExitComponent(TdmCommunicationsProtocol protocol)
        {
            // Returns the first match in Components order, or null when none matches. Later
            // factories with the same protocol are never used.
            return Components.FirstOrDefault(connectionFactory => connectionFactory.CommunicationsProtocol.Equals(protocol));
        }

        PRIRORA.SolraLor.Connections.Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol protocol, int deviceIndexOnHost)
        {
            var factory = ExitComponent(protocol);
            // A missing factory throws ArgumentException. Otherwise the int index is narrowed with
            // an explicit short cast, so in an unchecked context a value such as 40000 wraps to
            // -25536 instead of throwing.
            return factory == null ?
                   throw new System.ArgumentException("Unsupported protocol", "communicationsProtocol") :
                   factory.GetLocalTerminal((short) deviceIndexOnHost, PRIRORA.SolraLor.SignalFlows.TX);
        }

        PRIRORA.SolraLor.Connections.Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol protocol, int deviceIndexOnHost)
        {
            // This is the same lookup as the transmit method, differing only in requesting the RX
            // signal flow.
            var factory = ExitComponent(protocol);
            return factory == null ?
                   throw new System.ArgumentException("Unsupported protocol", "communicationsProtocol") :
                   factory.GetLocalTerminal((short) deviceIndexOnHost, PRIRORA.SolraLor.SignalFlows.RX);
        }

        #endregion
    }
}
