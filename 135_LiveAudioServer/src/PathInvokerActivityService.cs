/*
 * Serves as a bootstrap component whose work all happens in its MEF importing constructor. It
 * connects the imported MADI signal lock listener and redundancy controller to the AudioEngine
 * singleton. It gives the detection announcer the engine's status push handler. Only after that
 * wiring does it start handling port updates.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer {
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PathInvokerActivityService : IServerBootstrapComponent {
        [ImportingConstructor]
        private PathInvokerActivityService(
            MadiPortsSignalLockStatusListener madiPortsSignalLockStatusListener,
            MadiPortsRedundancyController madiPortsRedundancyController,
            BlacklightPortUpdatesHandler blacklightPortUpdatesHandler,
            BlacklightDeviceDetectionAnnouncer blacklightDeviceDetectionAnnouncer) {

            AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler =
                madiPortsSignalLockStatusListener.SignalLockUpdateHandler;

            AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController =
                madiPortsRedundancyController.HardwareRangeRedundancyController;

            // The announcer gets the engine's push handler here, before StartHandlingUpdates runs
            // on the line below.
            blacklightDeviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer(
                AudioEngine.Instance.BlacklightStatusPushHandler);
            blacklightPortUpdatesHandler.StartHandlingUpdates();
        }
    }
}
