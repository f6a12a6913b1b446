/*
 * MEF discovers the class through its IServerBootstrapComponent export and does all the work in
 * the importing constructor, which receives the BlacklightPortDriversManager from the container.
 * The constructor hooks MADI lock and redundancy handlers into the audio engine and connects
 * Blacklight status announcements. It also starts Blacklight port update handling and creates the
 * Blacklight bridge and Live Dante Expansion auto-association objects. The class keeps no fields.
 */
namespace LiveAudioServer {

	using System.ComponentModel.Composition;
	using PRIRORA.Blacklight;
	using PRIRORA.UtilsLib.Platform.Composition;

    using PRIRORA.AudioEngineLib;
    using PRIRORA.BulkIO;
    using PRIRORA.BlacklightIIBridge.DualDomain;
    using PRIRORA.LiveDanteExpansion.DualDomain;

    /// <summary>
    /// Sets up MADI port, Blacklight and Live Dante Expansion handling when the server starts.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    sealed class PathCollectionActivityQueue : ServerBootstrapComponent
    {
        #region Constructors

        [ImportingConstructor]
        PathCollectionActivityQueue(BlacklightPortDriversManager portDriversManager)
        {
            // Madi Ports

            // Signal Lock
            var madiSignalLockStatusListener = new MadiPortsSignalLockStatusListener();
            var madiPortsRedundancyController = new MadiPortsRedundancyController();

            // The audio engine keeps these handlers; the listener and controller objects
            // themselves are not stored here.
            AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = madiSignalLockStatusListener.SignalLockUpdateHandler;
            AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController = madiPortsRedundancyController.HardwareRangeRedundancyController;


            // Blacklight
            var deviceDetectionAnnouncer = BlacklightDeviceDetectionAnnouncer.Instance;
            deviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer(AudioEngine.Instance.BlacklightStatusPushHandler);
            // Port update handling starts right after the handler is constructed with the injected
            // drivers manager and the shared announcer.
            new BlacklightPortUpdatesHandler(portDriversManager, deviceDetectionAnnouncer).StartHandlingUpdates();

            // These auto-association objects are not kept in a field, so their effect comes from
            // what their constructors do.
            new BlacklightBridgeAutoAssociation(new BlacklightBridgeConnectedDeviceDetectionMonitor());

            // Live Dante Expansion
            new LiveDanteExpansionAutoAssociation(new LiveDanteExpansionConnectedDeviceDetectionMonitor(AudioEngine.Instance.LiveDanteExpansionConnectedDeviceChangedAnnouncer));
        }

        #endregion Constructors
    }
}
