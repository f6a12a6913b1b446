using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	[Export(typeof(IProvidesBlacklightBridgeDeviceNames))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class WindowListActivityService : IProvidesBlacklightBridgeDeviceNames
	{
		private readonly Dictionary<int, TreeNodeInvokerActivityService> deviceNameFunctions;

		[ImportingConstructor]
		public WindowListActivityService()
		{
			deviceNameFunctions = new Dictionary<int, TreeNodeInvokerActivityService>();
			foreach (int portNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.BlacklightPort))
			{
				deviceNameFunctions[portNumber] = new TreeNodeInvokerActivityService(portNumber);
				// Events from each port's name function are forwarded as DeviceNameChanged.
				deviceNameFunctions[portNumber].nodePositionAndlogCount += OnFunctionDeviceNameChanged;
			}
		}

		/// <summary>
		/// Gets the Dante device name to use for the specified Blacklight port number.
		/// </summary>
		public string GetDeviceName(int portNumber)
		{
			// In ClonePane mode names come from PartitionLayoutActivityService, not from the
			// per-port functions.
			if (PartitionLayoutActivityService.ClonePane)
			{
				return PartitionLayoutActivityService.LoadActivity(portNumber);
			}

			TreeNodeInvokerActivityService deviceNameFunction;
			// An unknown port number returns null rather than throwing.
			return deviceNameFunctions.TryGetValue(portNumber, out deviceNameFunction) ?
				deviceNameFunction.CurrentTextValue.TxtValue : null;
		}

		/// <summary>
		/// Return set of all currently known device names..
		/// </summary>
		public Dictionary<int, string> GetAllDeviceNamesByPort()
		{
			if (PartitionLayoutActivityService.ClonePane)
			{
				// Only ports created in the constructor appear in the result, in either mode.
				return deviceNameFunctions.ToDictionary(pair => pair.Key,
					pair => PartitionLayoutActivityService.LoadActivity(pair.Key));
			}

			return deviceNameFunctions.ToDictionary(pair => pair.Key,
				pair => pair.Value.CurrentTextValue.TxtValue);
		}

		/// <summary>
		/// Raised when a Dante device name has changed on any port.
		/// Signals which port has changed.
		/// </summary>
		public event EventHandler<IntValueEventArgs> DeviceNameChanged;

		private void RaiseDeviceNameChanged(IntValueEventArgs args)
		{
			DeviceNameChanged?.Invoke(this, args);
		}

		private void OnFunctionDeviceNameChanged(object sender, IntValueEventArgs args)
		{
			// Change notifications without arguments are dropped, because listeners need the port
			// in the args.
			if (args == null)
			{
				return;
			}

			RaiseDeviceNameChanged(args);
		}
	}
}
