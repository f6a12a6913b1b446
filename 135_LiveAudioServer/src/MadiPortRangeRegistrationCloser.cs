using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Runs as part of server bootstrap. Once it is constructed, no further MadiPortRange drivers
    /// can register.
    /// </summary>
    [Export(typeof (IServerBootstrapComponent))]
    sealed class MadiPortRangeRegistrationCloser : ServerBootstrapComponent
    {
        // [ImportingConstructor] tells MEF to expect all arguments to this constructor to be imported in order
        // This means you can use the resulting instance once the constructor has returned, so no leaking this
        [ImportingConstructor]
        MadiPortRangeRegistrationCloser(DeviceManager deviceManager)
        {
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }
    }
}
