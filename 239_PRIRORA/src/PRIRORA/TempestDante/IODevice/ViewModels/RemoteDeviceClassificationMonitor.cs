using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.ViewModels;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// Watches device classifications at the remote IO device regularity, using the shared
    /// functions location.
    /// </summary>
    public class RemoteDeviceClassificationMonitor : IndexedDeviceClassificationsMonitor
    {
        public RemoteDeviceClassificationMonitor()
            : base(AssignerRegularity.PerRemoteIODevice, AssignerFunctionsHelper.FunctionsLocation)
        {

        }
    }
}
