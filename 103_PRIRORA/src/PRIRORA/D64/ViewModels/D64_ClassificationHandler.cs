/*
 * A handler carries the D64 device classification, and its override builds the Dante device view
 * model by returning a new D64_ViewModel on each call.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.D64.ViewModels
{
    [DeviceClassification("D64", false)]
    public sealed class D64_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new D64_ViewModel();
        }
    }
}
