/*
 * Wires device monitoring into the audio engine when the composition container builds this
 * exported bootstrap component. The constructor receives the port drivers manager by import. It
 * hooks MADI lock-status and redundancy handlers into the AudioEngine singleton and connects
 * Blacklight detection announcements to the engine's status push handler. It then starts port
 * update handling and constructs the bridge and Dante expansion auto-association objects.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BulkIO;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class DeviceMonitoringBootstrapComponent : ServerBootstrapComponent
	{
		[ImportingConstructor]
		private DeviceMonitoringBootstrapComponent(BlacklightPortDriversManager portDriversManager)
		{
			MadiPortsSignalLockStatusListener madiPortsSignalLockStatusListener = new MadiPortsSignalLockStatusListener();
			MadiPortsRedundancyController madiPortsRedundancyController = new MadiPortsRedundancyController();
			AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = madiPortsSignalLockStatusListener.SignalLockUpdateHandler;
			AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController = madiPortsRedundancyController.HardwareRangeRedundancyController;
			BlacklightDeviceDetectionAnnouncer instance = BlacklightDeviceDetectionAnnouncer.Instance;
			// The detection announcer gets its status push handler before it is passed to the port
			// updates handler, which starts handling updates at once.
			instance.SetHardwareStatusChangeAnnouncer(AudioEngine.Instance.BlacklightStatusPushHandler);
			(new BlacklightPortUpdatesHandler(portDriversManager, instance)).StartHandlingUpdates();
			new BlacklightBridgeAutoAssociation(new BlacklightBridgeConnectedDeviceDetectionMonitor());
			new LiveDanteExpansionAutoAssociation(new LiveDanteExpansionConnectedDeviceDetectionMonitor(AudioEngine.Instance.LiveDanteExpansionConnectedDeviceChangedAnnouncer));
		}
	}
}
