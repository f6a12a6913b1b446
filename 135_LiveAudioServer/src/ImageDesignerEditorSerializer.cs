/*
 * Bootstrap component whose only action, when MEF constructs it, is to call CloseRegistration on
 * the device manager's MADI port range drivers.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ImageDesignerEditorSerializer : ServerBootstrapComponent
    {
        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private ImageDesignerEditorSerializer(DeviceManager deviceManager)
        {
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }
    }
}
