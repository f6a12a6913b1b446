using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export( typeof( IServerBootstrapComponent ) )]
    internal sealed class MadiPortRangeRegistrationCloser : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private MadiPortRangeRegistrationCloser( DeviceManager deviceManager )
        {
            // Closing registration at bootstrap makes any later MADI port range driver
            // registration fail to register.
            deviceManager.MadiPortRangeDrivers.CloseRegistration();// No FP MADI hardware on this platform, so don't allow any MADI port range drivers to register.
        }
    }
}
