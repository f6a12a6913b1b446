/*
 * Finds the local-host TDM terminals for a communications protocol by taking the first imported
 * LocalHostTdmConnectionFactory whose protocol equals the requested one. Both lookups share this
 * search and throw ArgumentException when no factory matches. The transmit lookup asks for the
 * ClientToServer terminal and the receive lookup for the ServerToClient one.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.BulkIO
{
  /// <summary>
  /// Under the Shared creation policy, the container gives every importer the same instance.
  /// </summary>
  [Export(typeof(ILooksUpLocalHostTdmTerminals))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  sealed class FunctionList : InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
  {
    public FunctionList() { }

    private LocalHostTdmConnectionFactory FindConnectionFactory([NotNull] TdmCommunicationsProtocol communicationsProtocol)
    {
      return Components.FirstOrDefault(factory => factory.CommunicationsProtocol.Equals(communicationsProtocol));
    }

    Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
    {
      var connectionFactory = FindConnectionFactory(communicationsProtocol);
      if (connectionFactory == null)
      {
        throw new ArgumentException("Unsupported protocol", nameof(communicationsProtocol));
      }
      // The host id is narrowed to short; in an unchecked context, values outside that range wrap,
      // so 32768 becomes -32768.
      return connectionFactory.GetLocalTerminal((short) hostId, SignalFlows.ClientToServer);
    }

    Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int hostId)
    {
      var connectionFactory = FindConnectionFactory(communicationsProtocol);
      if (connectionFactory == null)
      {
        throw new ArgumentException("Unsupported protocol", nameof(communicationsProtocol));
      }
      return connectionFactory.GetLocalTerminal((short) hostId, SignalFlows.ServerToClient);
    }
  }
}
