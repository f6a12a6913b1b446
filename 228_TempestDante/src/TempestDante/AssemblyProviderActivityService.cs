/*
 * Watches for browsed devices that change their name and asks the matching routing device to
 * re-resolve under the new name. The constructor subscribes to BrowsedDeviceNameChanged on
 * builderTable.CloseStub, and each event hands the node's Device to ReResolveRenamedDevice. That
 * method maps the device id to a browser index through builderTable.IncreaseAction and looks that
 * index up in the routing device registry. It then compares the browsed name with the router's
 * provisional name. A missing id, an unknown index, an absent routing device or an unchanged name
 * ends the check without action.
 */
namespace PRIRORA.TempestDante
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.TempestDante.Routing;
    using PRIRORA.UtilsLib.Composition;
    using Device = SolteRen.Browsing.Device;

    [Export(typeof (IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AssemblyProviderActivityService : IServerBootstrapComponent
    {
        private readonly BuilderTableActivityService builderTable;
        private readonly RoutingDeviceRegistry routingDeviceRegistry;

        [ImportingConstructor]
        private AssemblyProviderActivityService(BuilderTableActivityService builderTable, RoutingDeviceRegistry routingDeviceRegistry)
        {
            this.builderTable = builderTable;
            this.routingDeviceRegistry = routingDeviceRegistry;
            // Subscribing in the constructor means renames are tracked from the moment this shared
            // part is composed.
            builderTable.CloseStub.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;
        }

        private void ReResolveRenamedDevice(Device device)
        {
            SolteRen.DeviceId deviceId = device.SafelyGetDeviceId();
            // A null id gives nothing to match against the browser's index table, so the rename is
            // ignored.
            if (deviceId == null)
            {
                return;
            }

            int deviceIndex = builderTable.IncreaseAction.GetDeviceIndex(deviceId);
            if (deviceIndex == -1)
            {
                // The browser doesn't know anything about the device.
                return;
            }

            // The browser's device index is used directly as the routing registry's device id.
            RoutingDevice routingDevice = routingDeviceRegistry.GetDeviceById(deviceIndex);
            if (routingDevice == null)
            {
                // Not bothered that the device id's not known to the router..
                return;
            }

            string newName = device.Name;
            string provisionalName = routingDevice.Names.ProvisionalName;
            if (provisionalName == newName)
            {
                // We're all set here; the router already knows the device by this name.
                return;
            }

            DiagnosticResources.Trace.TraceEvent(eventType: TraceEventType.Warning, id: 0, format: "Detected that Dante device \"{0}\" has changed its name to \"{1}\"; queuing re-resolve for associated Dante routing device.", args: new object[]
            {
                provisionalName, newName
            });
            // The warning is traced before the call so the rename is logged. The returned
            // operation is not awaited, so the event handler returns at once.
            routingDevice.ReResolveAsync(newName);
        }

        private void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs e)
        {
            ReResolveRenamedDevice(e.Node.Device);
        }
    }
}
