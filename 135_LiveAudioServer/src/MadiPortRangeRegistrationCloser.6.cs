/*
 * Closes registration of MADI port range drivers on the device manager as soon as this bootstrap
 * component is composed, and keeps no state.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class MadiPortRangeRegistrationCloser : IServerBootstrapComponent
	{
		[ImportingConstructor]
		private MadiPortRangeRegistrationCloser(DeviceManager deviceManager)
		{
			deviceManager.MadiPortRangeDrivers.CloseRegistration();
		}
	}
}
