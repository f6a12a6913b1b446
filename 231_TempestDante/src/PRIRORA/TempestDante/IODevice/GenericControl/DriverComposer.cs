/*
 * Wires up the Dante driver in a fixed order. It creates one devices monitor and shares it with
 * the attention-LED registrar and the SNMP health monitor. It then registers the device component
 * factories, the profiler's parameter controller factories and the recalibrate-all switch
 * functions. Finally it registers the health monitor's GetHealthData as the local source for
 * NetworkIOStatus in the data cache.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.TempestDante.IODevice.GenericControl.Construction;
using PRIRORA.UtilsLib;
using TempestDante.IODevice.GenericControl;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	public static class DriverComposer
	{
		public static void ComposeDriver()
		{
			var devicesMonitor = new DanteDevicesMonitor();
			ClearAllAttentionLedsRegistrar.Instance.Initialise(devicesMonitor);
			AddComponents();
			AddProfilerFactories();
			AddFunctions();
			var healthMonitor = new DanteDevicesSnmpHealthMonitor(devicesMonitor);
			// The health data is supplied through a callback, so it is read from the monitor each
			// time the cache asks for it.
			Singleton<DataCache>.Instance.RegisterLocalDataSource(SysHealthInfoType.NetworkIOStatus, healthMonitor.GetHealthData);
		}

		private static void AddProfilerFactories()
		{
			Profiler.Instance.RegisterParameterControllerFactories(new ParameterControllerFactory[]
			{
				new LocalOwnershipStateParameterControllerFactory(),
				new OwnerNameParameterFactory(),
				new AnalogueInputModeParameterControllerFactory(),
				new LedColourParameterControllerFactory()
			});
		}

		private static void AddComponents()
		{
			// Each builder is used to make one kind of per-device control component, such as
			// browsed state, IP addresses, manufacturer, model or sample rate.
			var factories = new IBuildsDeviceControlComponent[]
			{
				new DeviceHasBeenBrowsedFunction.Builder(),
				new DeviceIpAddressesAssignerFunction.Factory(),
				new DeviceManufacturerAssignerFunction.Factory(),
				new DeviceModelFunction.Builder(),
				new DeviceSampleRateAssignerFunction.Factory()
			};
			DeviceControlComponentFactoryRegistry.Instance.RegisterFactories(factories);
		}

		private static void AddFunctions()
		{
			// The same id is given to both the event trigger switch and the press-and-hold switch.
			var functionId = new NetworkFunctionId("RecalibrateAllOwned", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
			string[] names = {"RcAl", "Recalibrate All"};
			// Neither object is kept in a variable. The trigger calls RecalibrateAllOwned.
			new EventTriggerSwitchAssignerFunction(functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, names, RecalibrateAllOwned, null, null, LedStatus.On, LedColourType.Red);
			new PressHoldSwitch(functionId, "RecalibrateAllOwned.PressHold");
		}

		private static void RecalibrateAllOwned()
		{
			// Every hosted device that implements IHasRecalibrateAllParameter is asked to set that
			// parameter to true, and devices whose parameter is null are skipped.
			PRIRORA.UtilsLib.EnumerableExtensions.ForEach(((DevicesHost) DanteDevicesHost.Instance).HostedDevices.OfType<IHasRecalibrateAllParameter>(), device => device.RecalibrateAllParameter?.RequestSet(true));
		}
	}
}
