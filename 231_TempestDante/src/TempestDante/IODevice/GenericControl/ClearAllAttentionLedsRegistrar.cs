/*
 * Registers the Boolean clear-all-attention function of each newly integrated Dante device with
 * the global clear-all-attention-LEDs function. A lazily created singleton is given a devices
 * monitor once. It then handles host integration events by walking from the device driver to its
 * parameter, to its device and parameter controllers, and on to the generic function.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	internal class ClearAllAttentionLedsRegistrar
	{
		public static ClearAllAttentionLedsRegistrar Instance => instance.Value;

		private DanteDevicesMonitor devicesMonitor;

		private ClearAllAttentionLedsRegistrar()
		{

		}

		private static readonly Lazy<ClearAllAttentionLedsRegistrar> instance = new Lazy<ClearAllAttentionLedsRegistrar>(() => new ClearAllAttentionLedsRegistrar());

		internal void Initialise(DanteDevicesMonitor devicesMonitor)
		{
			// Initialise may run only once; a second call trips this assertion.
			PriroraAssert.Assert(this.devicesMonitor == null);
			this.devicesMonitor = devicesMonitor;

			// Only devices integrated after this subscription are registered; earlier ones are not
			// picked up.
			DanteDevicesHost.Instance.HostedDevices.HostedDeviceIntegrated += HandleHostedDeviceIntegrated;
		}
		private void HandleHostedDeviceIntegrated(object sender, DeviceEventArgs e)
		{
			var danteDeviceDriver = e.DeviceDriver as DanteDeviceDriver;
			if (danteDeviceDriver == null) return;

			var clearAllAttentionParameter = danteDeviceDriver.GetClearAllAttentionDeviceParameter();
			if (clearAllAttentionParameter == null) return;

			// Each step stops quietly at the first missing link: a non-Dante driver, no clear-all
			// parameter, no controller or a function that is not Boolean.
			var deviceController = devicesMonitor.GetDeviceControllerForHostingIndex(danteDeviceDriver.IndexOnHost);
			var parameterController = deviceController?.GetParameterControllerForParameter(clearAllAttentionParameter.NetParameter);

			var boolGenericFunction = parameterController?.GenericFunction as BoolGenericFunction;
			if (boolGenericFunction == null) return;

			PRIRORA.IODevice.GenericControl.GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(boolGenericFunction);
		}
	}
}
