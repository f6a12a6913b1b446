/*
 * Plugs the shared TDM connection auto-builder into bridge start-up as an exported init component.
 * Construction and connection building come from the base class. This type supplies only the rule
 * for forming the remote TDM terminal: the remote device's host ID paired with a fixed port.
 */
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor;
using PRIRORA.DualDomainRouting;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;

namespace Blacklight.Bridge;
/// <summary>
/// Class to represent connections controller
/// </summary>
[Export(typeof(IBlacklightBridgeInitComponent))]
internal class ConnectionsController :
    TdmConnectionsAutoBuilder,
    IBlacklightBridgeInitComponent
{
    /// <summary>
    /// Port used for every remote TDM terminal, so remote host H always yields Terminal(H, 1).
    /// </summary>
    public const int RemoteTdmPort = 1;

    /// <summary>
    /// MEF calls this constructor and resolves the detector and connection factory from the
    /// container.
    /// </summary>
    [ImportingConstructor]
    public ConnectionsController(
        ConfiguredBlacklightBridgeDetector bridgeDetector,
        LocalHostBlacklightConnectionFactory connectionFactory) : base(
                                                      bridgeDetector,
                                                      connectionFactory)
    { }
    /// <summary>
    /// Get remote host terminal
    /// </summary>
    protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId) => new(
                                                                               remoteDeviceHostId,
                                                                               RemoteTdmPort)
                                                                           ;
}
