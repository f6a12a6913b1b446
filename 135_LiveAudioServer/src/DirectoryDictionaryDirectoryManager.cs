/*
 * Closes registration of MADI port-range drivers on the injected device manager as soon as MEF
 * constructs this bootstrap component; it keeps no state.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.CmdInterp;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class DirectoryDictionaryDirectoryManager : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private DirectoryDictionaryDirectoryManager(DeviceManager deviceManager)
        {
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }
    }
}
