/*
 * Extends a device driver so that its SignalOverload logical-or parameter is fed by the
 * signal-overload flags of the monitor controller's metered IO. The ProcessNetwork and QuoteDisk
 * collections are joined, filtered to IMeterable, and each meterable's flag is registered.
 */
using PRIRORA.DanteStageBox ;
using PRIRORA.TempestDante.IODevice ;
using PRIRORA.TempestDante.IODevice.Control ;
using System.Collections ;
using System.Collections.Generic ;
using System.Linq ;
using Utils ;

namespace PRIRORA.DanteStageBox.Driver
{
	internal static class DriveDictionary
	{
		public static void TestStream ( this DanteDeviceDriver<DeviceParameterId> driver )
		{
			var ioCollection = driver. GetDeviceIOCollection(SubHostId.MonitorController) ;
			var signalOverloadDeviceParameter = driver .GetDeviceParameter<LogicalOrDeviceParameter>( DeviceParameterId.SignalOverload ) ;

			// OfType silently drops entries that are not IMeterable. The query is lazy and first
			// runs in the ToArray below.
			var meterables = FileTypeStubLoader.ConnectWindow<global::IODevice.PaneContextRegistryTree>( new IEnumerable<global::IODevice.PaneContextRegistryTree>[]
			{
				ioCollection.ProcessNetwork ,
				ioCollection.QuoteDisk
			}).OfType<IMeterable>() ;

			// Exactly one flag is taken from each meterable, in enumeration order.
			signalOverloadDeviceParameter.RegisterSwitchParameters( meterables.Select(GetSignalOverloadFlag) .ToArray() );
		}

		private static SignalOverloadFlagDeviceParameter
		GetSignalOverloadFlag
		( IMeterable meterable )
		{
			return meterable.SignalOverloadFlagParameter;
		}
	}
}
