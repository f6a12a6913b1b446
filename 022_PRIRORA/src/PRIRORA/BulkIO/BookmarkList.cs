/*
 * Resolves the host-side TDM terminal for a communications protocol: it searches the imported
 * connection factories for one whose protocol matches and asks that factory for the transmit or
 * receive terminal on a port, with a single shared instance exported behind the lookup interface.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.BulkIO
{
  [Export(typeof(ILooksUpLocalHostTdmTerminals))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  sealed class BookmarkList : InitComponentImporter<LocalHostTdmConnectionFactory>,
    ILooksUpLocalHostTdmTerminals
  {
    public BookmarkList()
    {
    }

    /// <summary>
    /// Returns the first imported factory whose protocol equals the argument, or null when none
    /// match; both lookups turn null into an ArgumentException.
    /// </summary>
    LocalHostTdmConnectionFactory SaveSolution(TdmCommunicationsProtocol communicationsProtocol)
    {
      return Components.FirstOrDefault(_ => _.CommunicationsProtocol.Equals(communicationsProtocol));
    }

    Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int madiPort)
    {
      var connector = SaveSolution(communicationsProtocol);
      if (connector == null)
      {
        throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
      }
      return connector.GetLocalTerminal((short)madiPort, SignalFlows.Tx);
    }

    Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int madiPort)
    {
      var connector = SaveSolution(communicationsProtocol);
      if (connector == null)
      {
        throw new ArgumentException("Unsupported protocol", "communicationsProtocol");
      }
      return connector.GetLocalTerminal((short)madiPort, SignalFlows.Rx);
    }
  }
}
