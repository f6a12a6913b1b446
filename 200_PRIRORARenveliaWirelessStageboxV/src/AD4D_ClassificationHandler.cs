/*
 * Handler tagged with the AD4D classification whose factory override builds and returns a new
 * AD4D_ViewModel on every call.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    [DeviceClassification("AD4D", false)]
    public class AD4D_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new AD4D_ViewModel();
        }
    }
}
