/*
 * Handles devices classified as "MP8R" by returning a new MP8R_ViewModel each time the base
 * handler calls its build hook.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.BrineLinStageBox.ViewModels
{
    [DeviceClassification("MP8R", false)]
    public sealed class MP8R_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel() => new MP8R_ViewModel();
    }
}
