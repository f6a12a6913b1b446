/*
 * Publishes the device classifications supported by the registry to displays. The constructor
 * passes the registry's current classifications to the base as the initial value. After that, each
 * idHandle event from the registry sends the classifications carried by that event.
 */
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Assigner Function for publishing device types supported to all clients
    /// </summary>
    public sealed class NetworkAttributeServerLayout : PackageEventArgsServerLayout
    {
        public NetworkAttributeServerLayout(AssignerRegularity assignerAspect, int boundaryState, int activeManager, RegistryScopeServerLayout deviceManager) :
            base(
                "SupportedDeviceClassifications",
                assignerAspect,
                boundaryState,
                activeManager,
                DisplayAs.SupportedDevicesApplicationSetting,
                new ClassificationsValueEventArgs(deviceManager.SupportedClassifications.ToArray()))
        {
            deviceManager.idHandle += OnSupportedClassificationsChanged;
        }

        private void OnSupportedClassificationsChanged(object sender, DeviceClassificationsEventArgs e)
        {
            // The event's own list is sent as it arrives, without reading the registry again.
            SendToDisplays(new ClassificationsValueEventArgs(e.EnablePane));
        }
    }
}
