/*
 * Watches CheckMenu.BrowsedDeviceNameChanged and, for each event, follows the browsed device to
 * its routing device: first its device id, then the index FormatLine holds for that id, then the
 * matching entry in RoutingDeviceRegistry. When that routing device's provisional name differs
 * from the browsed name, it traces a warning and starts a re-resolve under the new name. A missing
 * link (no id, an index of -1, no registered device) or matching names ends the check without
 * doing anything. The container shares one instance, exported as IServerBootstrapComponent.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante
{
    /// <summary>
    ///   Watches for browsed devices changing their name and queues a re-resolve of the associated routing device.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( IServerBootstrapComponent ) )]
    internal sealed class BrowsedDeviceNameMonitor : IServerBootstrapComponent
    {
        private readonly ActivatorLoaderConditionInfo _contextHandle;
        private readonly RoutingDeviceRegistry _routingDeviceRegistry;

        [ImportingConstructor]
        private BrowsedDeviceNameMonitor( ActivatorLoaderConditionInfo contextHandle, RoutingDeviceRegistry routingDeviceRegistry )
        {
            _contextHandle = contextHandle;
            _routingDeviceRegistry = routingDeviceRegistry;
            // Subscribing here makes the monitor active as soon as composition constructs it, so
            // no later call is needed to start it.
            contextHandle.CheckMenu.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;
        }

        private void ReResolveRoutingDeviceIfRenamed( SolteRen.Browsing.Device device )
        {
            var deviceId = device.SafelyGetDeviceId();
            if( deviceId == null )
                return;

            var deviceIndex = _contextHandle.FormatLine.GetDeviceIndex( deviceId );
            if( deviceIndex == -1 )
                return;

            var routingDevice = _routingDeviceRegistry.GetDeviceById( deviceIndex );
            if( routingDevice == null )
                return;

            var browsedName = device.Name;
            var routingName = routingDevice.Names.ProvisionalName;
            // When the names are equal there is nothing to re-resolve, so repeated events for the
            // same name start no further work.
            if( routingName == browsedName )
                return;

            PRIRORA.TempestDante.Routing.DiagnosticResources.Trace.TraceEvent( TraceEventType.Warning, 0, "Detected that Dante device \"{0}\" has changed its name to \"{1}\"; queuing re-resolve for associated Dante routing device.", routingName, browsedName );
            routingDevice.ReResolveAsync( browsedName );
        }

        private void OnBrowsedDeviceNameChanged( object sender, NodeEventArgs e )
        {
            ReResolveRoutingDeviceIfRenamed( e.Node.Device );
        }
    }
}
