/*
 * Looks up the local host's TDM terminals for a given protocol, and is exported as the shared
 * ILooksUpLocalHostTdmTerminals. It searches the imported LocalHostTdmConnectionFactory components
 * for the first one whose protocol equals the requested protocol. That factory is then asked for
 * the transmit or receive terminal of a host index.
 */
namespace BulkIO;

using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib.Platform.Composition;

[Export(typeof(ILooksUpLocalHostTdmTerminals))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class LocalHostTdmTerminalTable : InitComponentImporter<LocalHostTdmConnectionFactory>, ILooksUpLocalHostTdmTerminals
{
  private LocalHostTdmConnectionFactory? FindFactory(TdmCommunicationsProtocol communicationsProtocol) => Components.FirstOrDefault(f => f.CommunicationsProtocol.Equals(communicationsProtocol));

  public LocalHostTdmTerminalTable()
  {
  }

  /// <summary>
  /// An unmatched protocol throws ArgumentException, and the host index is narrowed to short before
  /// the factory lookup.
  /// </summary>
  Terminal ILooksUpLocalHostTdmTerminals.GetTxTerminal(TdmCommunicationsProtocol communicationsProtocol, int deviceHostIndex) => (FindFactory(communicationsProtocol) ?? throw new ArgumentException("Unsupported protocol", nameof(communicationsProtocol))).GetLocalTerminal((short)deviceHostIndex, SignalFlows.Transmit);

  Terminal ILooksUpLocalHostTdmTerminals.GetRxTerminal(TdmCommunicationsProtocol communicationsProtocol, int deviceHostIndex) => (FindFactory(communicationsProtocol) ?? throw new ArgumentException("Unsupported protocol", nameof(communicationsProtocol))).GetLocalTerminal((short)deviceHostIndex, SignalFlows.Receive);
}
