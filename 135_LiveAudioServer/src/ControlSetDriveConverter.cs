/*
 * Exported to the composition container as a server bootstrap component, and does all of its work
 * in its constructor. It attaches MADI port lock status and redundancy handlers to the audio
 * engine and points the Blacklight detection announcer at the engine's status push handler. It
 * then starts Blacklight port update handling and creates auto-association objects for Blacklight
 * bridges and Live Dante expansions.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ControlSetDriveConverter : ServerBootstrapComponent
    {
        /// <summary>
        /// The constructor is private, so only MEF composition creates this class, and it supplies
        /// the BlacklightPortDriversManager.
        /// </summary>
        [ImportingConstructor]
        private ControlSetDriveConverter(BlacklightPortDriversManager portDriversManager)
        {
            MadiPortsSignalLockStatusListener madiPortsSignalLockStatusListener = new MadiPortsSignalLockStatusListener();
            MadiPortsRedundancyController controller = new MadiPortsRedundancyController();
            AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = madiPortsSignalLockStatusListener.SignalLockUpdateHandler;
            AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController = controller.HardwareRangeRedundancyController;
            BlacklightDeviceDetectionAnnouncer deviceDetectionAnnouncer = BlacklightDeviceDetectionAnnouncer.Instance;
            // The announcer gets its push handler before port update handling starts on the next
            // line, so status changes found while handling updates can go to the audio engine.
            deviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer(AudioEngine.Instance.BlacklightStatusPushHandler);
            new BlacklightPortUpdatesHandler(portDriversManager, deviceDetectionAnnouncer).StartHandlingUpdates();
            // Neither auto-association object is stored in a field here; each is created only for
            // what its constructor sets up.
            new BlacklightBridgeAutoAssociation(new BlacklightBridgeConnectedDeviceDetectionMonitor());
            new LiveDanteExpansionAutoAssociation(new LiveDanteExpansionConnectedDeviceDetectionMonitor(AudioEngine.Instance.LiveDanteExpansionConnectedDeviceChangedAnnouncer));
        }
    }
}
