/*
 * A shared bootstrap part that keeps routing devices in step with browsed Dante device names. The
 * constructor subscribes to the browsing component's name-change event. Each change is followed
 * from the device id to a routing device index and then to a registered routing device. If the new
 * name differs from that routing device's provisional name, a warning is traced and a re-resolve
 * under the new name is queued. Any missing link in that chain ends the handling without a
 * message.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using SolteRen;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante
{
    //Import the dependency and force immediate creation of it and its dependencies
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class TemplateManagerBuilderType : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private TemplateManagerBuilderType(DirectoryQueueBuilderType browsingComponent, RoutingDeviceRegistry routingDeviceRegistry)
        {
            this.browsingComponent = browsingComponent;
            this.routingDeviceRegistry = routingDeviceRegistry;

            // Subscribing in the constructor makes construction alone enough for this part to
            // start reacting to name changes.
            browsingComponent.DetachMethod.BrowsedDeviceNameChanged += OnBrowsedDeviceNameChanged;
        }

        private void HandleDeviceNameChanged(SolteRen.Browsing.Device device)
        {
            DeviceId deviceId = device.SafelyGetDeviceId();
            if ((deviceId == null))
                return;

            // A value of -1 means the browsing component has no routing device index for this
            // device id.
            int routingDeviceId = browsingComponent.CheckAction.GetDeviceIndex(deviceId);
            if ((routingDeviceId == -1))
                return;

            RoutingDevice relatedRoutingDevice = routingDeviceRegistry.GetDeviceById(routingDeviceId);
            if ((relatedRoutingDevice == null))
                return;

            string newDeviceName = device.Name;
            string oldDeviceName = relatedRoutingDevice.Names.ProvisionalName;
            // The comparison is ordinal and case-sensitive. Old "A" and new "A" do nothing, while
            // old "A" and new "a" trigger the re-resolve.
            if ((oldDeviceName == newDeviceName))
                return;

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Detected that Dante device \"{0}\" has changed its name to \"{1}\"; queuing re-resolve for associated Dante routing device.", oldDeviceName, newDeviceName);
            // The asynchronous re-resolve is started and not awaited, so the event handler returns
            // at once.
            relatedRoutingDevice.ReResolveAsync(newDeviceName);
        }

        private readonly DirectoryQueueBuilderType browsingComponent;
        private readonly RoutingDeviceRegistry routingDeviceRegistry;
        private void OnBrowsedDeviceNameChanged(object sender, NodeEventArgs e)
        {
            HandleDeviceNameChanged(e.Node.Device);
        }
    }

}
