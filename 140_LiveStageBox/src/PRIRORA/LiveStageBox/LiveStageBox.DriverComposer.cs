/*
 * Exported as one shared bootstrap component. On construction it registers the stage box factory
 * and a detector built on that same factory instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using LiveStageBox;

namespace PRIRORA.LiveStageBox
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class DriverComposer : ServerBootstrapComponent
	{
		public DriverComposer()
		{
			var stageBoxDriverFactory = new StageBoxDriverFactory();
			DeviceFactoryRegistry.Instance.Register(stageBoxDriverFactory);
			// The detector hands this factory back through DeviceFactory, tying detection to the
			// drivers it can build.
			DeviceDetectorRegistry.Instance.Register(new StageBoxDeviceDetector(stageBoxDriverFactory));
		}
	}
}
