/*
 * Bootstrap component whose only action is to close registration of MADI port range drivers on the
 * device manager when composition constructs it.
 */
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class MadiPortRangeRegistrationCloser : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private MadiPortRangeRegistrationCloser(DeviceManager deviceManager)
        {
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }
    }
}
