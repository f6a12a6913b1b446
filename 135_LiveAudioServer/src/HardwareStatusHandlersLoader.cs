/*
 * When composed, wires the imported hardware status handlers into
 * AudioEngine.GroupToken.DisableDrive. The signal lock handler and the redundancy controller are
 * assigned to its members, and the device detection announcer is given FindEditor as its
 * announcer. Port update handling starts last.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export (typeof (SymbolContextStubLoader))]
    internal sealed class HardwareStatusHandlersLoader : SymbolContextStubLoader
    {
        [ImportingConstructor]
        private HardwareStatusHandlersLoader (MadiPortsSignalLockStatusListener signalLockListener, MadiPortsRedundancyController redundancyController, BlacklightPortUpdatesHandler portUpdatesHandler,
            BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer)
        {
            AudioEngine.GroupToken.DisableDrive.CheckEmulator.DetachBookmark = signalLockListener.SignalLockUpdateHandler;
            AudioEngine.GroupToken.DisableDrive.UnregisterMenuItem.ProcessNetwork =
                redundancyController.HardwareRangeRedundancyController;
            deviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer (AudioEngine.GroupToken.DisableDrive.FindEditor);
            // Runs after the assignments above, so any update handled from here on finds them
            // already set.
            portUpdatesHandler.StartHandlingUpdates();
        }
    }
}
