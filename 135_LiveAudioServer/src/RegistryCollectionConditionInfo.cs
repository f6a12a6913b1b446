/*
 * When this bootstrap component is constructed during composition, it closes registration of the
 * MADI port range drivers on the device manager.
 */
using System.ComponentModel.Composition;

using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	sealed class RegistryCollectionConditionInfo : IServerBootstrapComponent
	{
		[ImportingConstructor]
		RegistryCollectionConditionInfo(DeviceManager deviceManager)
		{
			deviceManager.MadiPortRangeDrivers.CloseRegistration();
		}
	}
}
