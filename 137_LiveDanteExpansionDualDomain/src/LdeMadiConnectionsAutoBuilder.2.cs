/*
 * Adapts the TDM connections auto-builder to MADI. It passes the base class the device detector
 * and the local MADI connection factory, supplies a trace source, and maps a remote device's host
 * ID to that device's MADI terminal.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Madi;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain {
  /// <summary>
  /// Automatically and manually controls the MADI connections between this host and remote LiveDanteExpansion devices.
  /// </summary>
  [Export(typeof(ILiveDanteExpansionInitComponent))]
  sealed class LdeMadiConnectionsAutoBuilder : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent {
    [ImportingConstructor]
    LdeMadiConnectionsAutoBuilder(
        ConfiguredLiveDanteExpansionDetector detector, LocalHostMadiConnectionFactory connectionFactory) : 
        base(detector, connectionFactory) { }

    protected override SeverityTraceSource Trace {
      get { return trace; }
    }

    /// <summary>
    /// The terminal is derived from the host ID alone, so equal host IDs always map to the same
    /// terminal.
    /// </summary>
    protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId) {
      return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
    }

    /// <summary>
    /// Each instance creates its own trace source, named MadiConnectionsAutoBuilder, which emits
    /// Information level and more severe events.
    /// </summary>
    readonly SeverityTraceSource trace = new SeverityTraceSource("MadiConnectionsAutoBuilder", SourceLevels.Information);
  }
}
