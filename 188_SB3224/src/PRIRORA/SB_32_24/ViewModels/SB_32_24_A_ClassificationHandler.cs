/*
 * For a device classified as "SB 32.24", the handler builds a new SB_32_24_A_ViewModel on each
 * call.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.SB_32_24.ViewModels
{
    [DeviceClassification("SB 32.24", false)]
    public sealed class SB_32_24_A_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new SB_32_24_A_ViewModel();
        }
    }
}
