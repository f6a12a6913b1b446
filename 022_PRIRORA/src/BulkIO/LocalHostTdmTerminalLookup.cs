/*
 * Exported as one shared instance, it searches the factories it imports for the first whose
 * communications protocol equals the requested one. It then asks that factory for the local
 * terminal of a host, outgoing for transmit or incoming for receive. A protocol with no matching
 * factory raises ArgumentException.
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
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ILooksUpLocalHostTdmTerminals))]
    internal sealed class LocalHostTdmTerminalLookup : InitComponentImporter<PRIRORA.BulkIO.LocalHostTdmConnectionFactory>,
                                                  ILooksUpLocalHostTdmTerminals
    {
        public LocalHostTdmTerminalLookup()
        {
        }

        /// <summary>
        /// This is a linear search over the imported components that returns null when none
        /// matches; if several factories share a protocol, the first in enumeration order wins.
        /// </summary>
        private PRIRORA.BulkIO.LocalHostTdmConnectionFactory FindFactory(PRIRORA.BulkIO.TdmCommunicationsProtocol communicationsProtocol)
        {
            return
                Components.FirstOrDefault(
                    factory => factory.CommunicationsProtocol.Equals(communicationsProtocol));
        }

        #region Implementation of ILooksUpLocalHostTdmTerminals

        Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(PRIRORA.BulkIO.TdmCommunicationsProtocol communicationsProtocol, int hostId)
        {
            var factory = FindFactory(communicationsProtocol);
            if(factory == null)
            {
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
            }
            // hostId is narrowed to short, so in an unchecked context a value outside the short
            // range wraps instead of throwing.
            return factory.GetLocalTerminal((short) hostId, SignalFlows.Out);
        }

        Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(PRIRORA.BulkIO.TdmCommunicationsProtocol communicationsProtocol, int hostId)
        {
            var factory = FindFactory(communicationsProtocol);
            if(factory == null)
            {
                throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
            }
            // This differs from the transmit lookup only in asking for SignalFlows.In.
            return factory.GetLocalTerminal((short) hostId, SignalFlows.In);
        }

        #endregion Implementation of ILooksUpLocalHostTdmTerminals
    }
}
