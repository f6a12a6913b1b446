/*
 * Closes registration of the MADI port range drivers on the injected device manager when MEF
 * composes this exported bootstrap component.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ContextInfoActivityQueue : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private ContextInfoActivityQueue(DeviceManager deviceManager)
        {
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }
    }
}
