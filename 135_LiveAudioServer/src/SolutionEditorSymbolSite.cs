/*
 * Exported through MEF as a server bootstrap component whose constructor does all its work. It
 * plugs MADI signal-lock and redundancy handlers into the AudioEngine singleton and wires the
 * device detection announcer to the engine. It then starts port update handling and creates the
 * bridge and Dante expansion auto-association objects.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class SolutionEditorSymbolSite : ServerBootstrapComponent
    {
        #region Constructors

        [ImportingConstructor]
        private SolutionEditorSymbolSite(BlacklightPortDriversManager portDriversManager)
        {
            var signalLockUpdatesHandler = new MadiPortsSignalLockStatusListener();
            var redundancyControlHandler = new MadiPortsRedundancyController();

            AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = signalLockUpdatesHandler.SignalLockUpdateHandler;
            AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController = redundancyControlHandler.HardwareRangeRedundancyController;

            // The announcer gets its status change handler before the port updates handler is
            // given the announcer and started.
            var announcer = BlacklightDeviceDetectionAnnouncer.Instance;
            announcer.SetHardwareStatusChangeAnnouncer(AudioEngine.Instance.BlacklightStatusPushHandler);
            new BlacklightPortUpdatesHandler(portDriversManager, announcer).StartHandlingUpdates();
            
            new BlacklightBridgeAutoAssociation(new BlacklightBridgeConnectedDeviceDetectionMonitor());

            new LiveDanteExpansionAutoAssociation(new LiveDanteExpansionConnectedDeviceDetectionMonitor(AudioEngine.Instance.LiveDanteExpansionConnectedDeviceChangedAnnouncer));
        }

        #endregion
    }
}
