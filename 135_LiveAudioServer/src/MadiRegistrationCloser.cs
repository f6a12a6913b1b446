/*
 * Bootstrap component whose only work is done in its constructor. When composition creates it, it
 * closes registration on the device manager's MADI port-range drivers.
 */
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;
namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class MadiRegistrationCloser : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private MadiRegistrationCloser(DeviceManager deviceManager)
        {
            // Close registration on begin MADI BULK IO devices here
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }
    }
}
