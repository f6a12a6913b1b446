/*
 * Wires port-status and device-detection hooks into the shared audio engine when composition
 * creates this exported bootstrap component. The constructor assigns a new signal-lock listener's
 * and redundancy controller's delegates to the engine's hardware-range hooks. It hands the
 * engine's push handler to the detection announcer before port update handling starts, then sets
 * up auto association for bridge and expansion devices.
 */
namespace LiveAudioServer
{
    [System.ComponentModel.Composition.Export(typeof(
        PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent))]
    internal sealed class
        MadiAndBlacklightBootstrapComponent : PRIRORA.UtilsLib.Platform.Composition.ServerBootstrapComponent
    {
        /// <summary>
        /// Composition calls this private constructor and supplies the port drivers manager from
        /// its container, so all wiring happens once per component instance.
        /// </summary>
        [System.ComponentModel.Composition.ImportingConstructor]
        private MadiAndBlacklightBootstrapComponent(PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager)
        {
            var signalLockUpdateHandler = new PRIRORA.BulkIO.MadiPortsSignalLockStatusListener();
            var redundancyController = new PRIRORA.BulkIO.MadiPortsRedundancyController();

            // The engine keeps only the delegate, so engine lock updates call into this listener
            // instance.
            PRIRORA.AudioEngineLib.AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler =
                signalLockUpdateHandler.SignalLockUpdateHandler;

            PRIRORA.AudioEngineLib.AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController =
                redundancyController.HardwareRangeRedundancyController;

            var detectionAnnouncer =
                PRIRORA.Blacklight.BlacklightDeviceDetectionAnnouncer.Instance;
            // This runs before StartHandlingUpdates below, so the engine handler is already set
            // when update handling begins.
            detectionAnnouncer.SetHardwareStatusChangeAnnouncer(
                PRIRORA.AudioEngineLib.AudioEngine.Instance.BlacklightStatusPushHandler);

            // The handler is started here and no reference to it is kept by this constructor.
            new PRIRORA.Blacklight.BlacklightPortUpdatesHandler(portDriversManager, detectionAnnouncer)
                .StartHandlingUpdates();

            // Blacklight Bridges auto association
            new PRIRORA.BlacklightIIBridge.DualDomain.BlacklightBridgeAutoAssociation(
                new PRIRORA.BlacklightIIBridge.DualDomain.BlacklightBridgeConnectedDeviceDetectionMonitor());

            // Live Dante Expansion auto association
            new PRIRORA.LiveDanteExpansion.DualDomain.LiveDanteExpansionAutoAssociation(
                new PRIRORA.LiveDanteExpansion.DualDomain.LiveDanteExpansionConnectedDeviceDetectionMonitor(
                    PRIRORA.AudioEngineLib.AudioEngine.Instance.LiveDanteExpansionConnectedDeviceChangedAnnouncer));
        }
    }
}
