/*
 * Lazily created singleton that links each hosted Dante driver's clear-all-attention parameter to
 * the global clear-all-attention function. RebuildPath stores the devices monitor once and then
 * subscribes to the host's integrated event. For each integrated Dante driver, the handler finds
 * the controller for its IndexOnHost and then the parameter controller. If the generic function
 * behind it is a BoolGenericFunction, it is registered with the global function.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl
{
	internal class NetworkAttributePartitionOptions
	{
		private NetworkAttributePartitionOptions()
		{
		}

		private static readonly Lazy<NetworkAttributePartitionOptions> lazyInstance =
			new Lazy<NetworkAttributePartitionOptions>(() => new NetworkAttributePartitionOptions());

		public static NetworkAttributePartitionOptions ChangeMemory => lazyInstance.Value;

		internal void RebuildPath(OptionsTypePartitionOptions monitor)
		{
			// The assert expects a single call, with the monitor still unset.
			PriroraAssert.Assert(devicesMonitor == null);
			devicesMonitor = monitor;
			// The subscription comes after the monitor is stored, so the handler sees the monitor
			// set.
			DanteDevicesHost.Instance.HostedDevices.HostedDeviceIntegrated += HostedDeviceIntegratedHandler;
		}

		private void HostedDeviceIntegratedHandler(object sender, DeviceEventArgs args)
		{
			var driver = args.DeviceDriver as DanteDeviceDriver;
			if (driver != null)
			{
				var parameter = driver.GetClearAllAttentionDeviceParameter();
				if (parameter != null)
				{
					// The null-conditional chain skips registration when either the device
					// controller or the parameter controller is absent.
					var parameterController = devicesMonitor.GetDeviceControllerForHostingIndex(driver.IndexOnHost)
						?.GetParameterControllerForParameter(parameter.NetParameter);
					var function = parameterController?.GenericFunction as BoolGenericFunction;
					if (function != null)
					{
						GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(function);
					}
				}
			}
		}

		private OptionsTypePartitionOptions devicesMonitor;
	}
}
