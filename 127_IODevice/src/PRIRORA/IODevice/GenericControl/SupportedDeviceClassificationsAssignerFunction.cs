/*
 * Output-only function advertising which device classifications the host supports. Its initial
 * value is an array snapshot of SupportedClassifications taken at construction. Each
 * SupportedClassificationsChanged event then sends the classifications carried by that event to
 * displays.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class SupportedDeviceClassificationsAssignerFunction : OutputOnlyAssignerFunction
    {
        public SupportedDeviceClassificationsAssignerFunction(AssignerRegularity regularity, int regular,
            int index, IHostsDevices devicesHost)
            : base("SupportedDeviceClassifications", regularity, regular, index, DisplayAs.DisplayAsIODeviceClassifications,
                new ClassificationsValueEventArgs(devicesHost.SupportedClassifications.ToArray()))
        {
            devicesHost.SupportedClassificationsChanged += DevicesHost_SupportedClassificationsChanged;
        }

        private void DevicesHost_SupportedClassificationsChanged(object sender, DeviceClassificationsEventArgs e)
        {
            // The event's own classifications are sent; the host's property is not read again.
            SendToDisplays(new ClassificationsValueEventArgs(e.Classifications));
        }
    }
}
