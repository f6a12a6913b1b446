/*
 * Runs at server startup as an exported bootstrap component and wires hardware status monitoring
 * into the audio engine. MADI port lock and redundancy handlers are installed on
 * AudioEngine.Instance. Blacklight detection is tied to the engine's status push handler before
 * port updates start being handled. Bridge auto-association objects are then created for
 * Blacklight and Live Dante Expansion devices.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Discovered by MEF composition under the IServerBootstrapComponent contract, so it is created
    /// by the container rather than by direct calls.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class HardwareMonitoringBootstrapComponent : ServerBootstrapComponent
    {
        /// <summary>
        /// MEF can call this private constructor and supplies the BlacklightPortDriversManager. All
        /// the setup happens during composition.
        /// </summary>
        [ImportingConstructor]
        private HardwareMonitoringBootstrapComponent(BlacklightPortDriversManager blacklightPortDriversManager)
        {
            var signalLockStatusListener = new MadiPortsSignalLockStatusListener();
            var redundancyController = new MadiPortsRedundancyController();

            // Only the handler delegates are stored on the engine. The listener and controller
            // objects live on through those delegates.
            AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = signalLockStatusListener.SignalLockUpdateHandler;
            AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController = redundancyController.HardwareRangeRedundancyController;

            var blacklightDeviceDetectionAnnouncer = BlacklightDeviceDetectionAnnouncer.Instance;
            // The status announcer is set before StartHandlingUpdates so that updates handled from
            // the start have somewhere to be announced.
            blacklightDeviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer(AudioEngine.Instance.BlacklightStatusPushHandler);
            var blacklightPortsUpdatesMonitorer = new BlacklightPortUpdatesHandler(blacklightPortDriversManager, blacklightDeviceDetectionAnnouncer);
            // From here on, port updates from the drivers manager are handled using the announcer
            // configured above.
            blacklightPortsUpdatesMonitorer.StartHandlingUpdates();

            var blacklightBridgeAssociationController = new BlacklightBridgeAutoAssociation(new BlacklightBridgeConnectedDeviceDetectionMonitor());
            var liveDanteExpansionBridgeAssociationController = new LiveDanteExpansionAutoAssociation(new LiveDanteExpansionConnectedDeviceDetectionMonitor(
                                                                                                         AudioEngine.Instance.LiveDanteExpansionConnectedDeviceChangedAnnouncer));
        }
    }
}
