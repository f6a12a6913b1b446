/*
 * Registers a handler for the "A32" device classification whose view-model factory hook returns a
 * new A32_ViewModel on every call.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.A32.ViewModels
{
    [DeviceClassification("A32", false)]
    public sealed class A32_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new A32_ViewModel();
        }
    }
}
