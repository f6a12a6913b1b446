/*
 * Tags a handler with the "PatchR" classification; its builder override returns a new
 * PatchR_ViewModel on each call.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.PatchR.ViewModels
{
    [DeviceClassification("PatchR", false)]
    public sealed class PatchR_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel() => 
            new PatchR_ViewModel();
    }
}
