/*
 * Closes registration of MADI port range drivers on the device manager during server bootstrap.
 * This happens solely as a side effect of the container constructing the component.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class MadiPortRangeRegistrationCloser : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private MadiPortRangeRegistrationCloser(DeviceManager deviceManager)
        {
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }
    }
}
