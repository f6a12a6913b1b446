/*
 * Handler tagged with the ULXD4Q classification whose factory override builds and returns a new
 * ULXD4Q_ViewModel on every call.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    [DeviceClassification("ULXD4Q", false)]
    public class ULXD4Q_ClassificationHandler: DanteDeviceClassificationsHandler
    {
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel ()
        {
            return new ULXD4Q_ViewModel();
        }
    }
}
