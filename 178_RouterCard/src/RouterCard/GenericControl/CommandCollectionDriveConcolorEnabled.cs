/*
 * Provides two immutable generic pair types with value equality, and a controller that ties one
 * device's clear-attention-LED parameter to its router card. The range controller's LINQ pipeline
 * uses the pairs to carry a device with its slots, and an ADC with its slot. The controller looks
 * up its device by index, and the exported Builder creates one controller per device index. The
 * device's AttentionClearAll net parameter is attached with Control level only when this host has
 * Tx, and with None otherwise. Without a device, router card host or router card, the parameter is
 * detached. The attachment is re-evaluated when the collection changes, or when device settings
 * change for this index, and the parameter's generic function is registered with the global
 * clear-all function.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;

namespace RouterCard.GenericControl
{
	#region Pair<T1, T2> class

	/// <summary>
	/// Two pairs are equal when both members match under the default comparers. A functions
	/// sequence therefore matches only by that comparer's rule, which for a plain enumerable is
	/// reference equality.
	/// </summary>
	internal sealed class DeviceFunctionsPair<T0, T1>
	{
		public DeviceFunctionsPair(T0 device, T1 functions)
		{
			this.deviceValue = device;
			this.functionsValue = functions;
		}

		public T0 device
		{
			get { return deviceValue; }
		}

		public T1 functions
		{
			get { return functionsValue; }
		}

		public override bool Equals(object value)
		{
			var other = value as DeviceFunctionsPair<T0, T1>;
			return other != null
				&& EqualityComparer<T0>.Default.Equals(deviceValue, other.deviceValue)
				&& EqualityComparer<T1>.Default.Equals(functionsValue, other.functionsValue);
		}

		public override int GetHashCode()
		{
			// The two member hashes are mixed by multiply-add inside unchecked, so overflow wraps
			// instead of throwing. Because it uses the same comparers as Equals, equal pairs hash
			// alike.
			return unchecked(
				(-1490406009 * -1521134295 +
				EqualityComparer<T0>.Default.GetHashCode(deviceValue)) * -1521134295 +
				EqualityComparer<T1>.Default.GetHashCode(functionsValue));
		}

		public override string ToString()
		{
			// The doubled braces print as literal braces, and the null provider means the current
			// culture is used.
			return string.Format(null, "{{ device = {0}, functions = {1} }}", deviceValue, functionsValue);
		}

		/// <summary>
		/// The backing fields are hidden in the debugger, so only the properties show.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 deviceValue;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 functionsValue;
	}

	#endregion

	/// <summary>
	/// The constructor ignores its string, so the attribute carries no data.
	/// </summary>
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}

	#region Pair<T1, T2> class

	/// <summary>
	/// Works the same as DeviceFunctionsPair, but names its members adc and slot.
	/// </summary>
	internal sealed class AdcSlotPair<T0, T1>
	{
		public AdcSlotPair(T0 adc, T1 slot)
		{
			this.adcValue = adc;
			this.slotValue = slot;
		}

		public T0 adc
		{
			get { return adcValue; }
		}

		public T1 slot
		{
			get { return slotValue; }
		}

		public override bool Equals(object value)
		{
			var other = value as AdcSlotPair<T0, T1>;
			return other != null
				&& EqualityComparer<T0>.Default.Equals(adcValue, other.adcValue)
				&& EqualityComparer<T1>.Default.Equals(slotValue, other.slotValue);
		}

		public override int GetHashCode()
		{
			return unchecked(
				(452906208 * -1521134295 +
				EqualityComparer<T0>.Default.GetHashCode(adcValue)) * -1521134295 +
				EqualityComparer<T1>.Default.GetHashCode(slotValue));
		}

		public override string ToString()
		{
			return string.Format(null, "{{ adc = {0}, slot = {1} }}", adcValue, slotValue);
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 adcValue;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 slotValue;
	}

	#endregion

	internal sealed class RackAttentionLedsController
	{
		private readonly DeviceCollection devices;
		private readonly int deviceIndex;
		private readonly ParameterController<bool> clearAttentionLedsController;
		private bool hostIsMasterOfManagedDevice;

		public RackAttentionLedsController(
			MadiPortDriver port,
			DeviceCollection devices,
			int deviceIndex)
		{
			AssignerRegularity functionsConnectionPointType;
			int functionsNumberOfInputs, functionsNumberOfOutputs;
			port.GetAssignerFunctionArguments(
				out functionsConnectionPointType,
				out functionsNumberOfInputs,
				out functionsNumberOfOutputs);

			this.devices = devices;
			this.deviceIndex = deviceIndex;
			// The parameter's name uses a one-based device number: index 0 gives
			// "ClearRackAttentionLeds1".
			this.clearAttentionLedsController = new ClearAttentionLedsParameterController(
				"ClearRackAttentionLeds" + (deviceIndex + 1),
				functionsConnectionPointType,
				functionsNumberOfInputs,
				functionsNumberOfOutputs);

			// Both handlers are subscribed before the first UpdateAttachment, so no later change
			// is missed.
			this.devices.CollectionChanged += OnDevicesCollectionChanged;
			this.devices.SettingsChanged += OnDevicesSettingsChanged;
			UpdateAttachment();
			GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
				this.clearAttentionLedsController.GenericFunction as BoolGenericFunction);
		}

		public IControlsParameter<bool> ClearAttentionLedsParameter
		{
			get { return clearAttentionLedsController; }
		}

		private DeviceDriverBase Device
		{
			// The device is looked up on each access, so it follows the collection's current
			// contents.
			get { return devices.GetDevice(deviceIndex); }
		}

		private bool HostIsMasterOfManagedDevice
		{
			get { return hostIsMasterOfManagedDevice; }
			set { hostIsMasterOfManagedDevice = value; }
		}

		private void OnDevicesCollectionChanged(object sender, EventArgs e)
		{
			UpdateAttachment();
		}

		private void OnDevicesSettingsChanged(object sender, SettingsEventArgs e)
		{
			// Events for other devices are ignored, and only settings of type DeviceSettings
			// trigger a re-attach.
			if (e.DeviceIndex != this.deviceIndex)
			{
				return;
			}

			if (e.Settings is PRIRORA.NetworkTypes.IODevice.DeviceSettings)
			{
				UpdateAttachment();
			}
		}

		private void UpdateAttachment()
		{
			var device = Device;
			if (device != null)
			{
				var portCard = device as IHostsRouterCard;
				if (portCard != null)
				{
					var card041 = portCard.RouterCard;
					if (card041 != null)
					{
						// HostHasTx is nullable, and an unknown value counts as not master.
						var hostHasTx = device.Settings.HostHasTx;
						HostIsMasterOfManagedDevice = hostHasTx.HasValue && hostHasTx.Value;

						// The control level follows mastership: Control when this host has Tx,
						// None otherwise, so only the master gets a non-None level.
						card041.AttentionClearAll.NetParameter.Attach(
							ClearAttentionLedsParameter,
							HostIsMasterOfManagedDevice ? ControlLevel.Control : ControlLevel.None);
						// Returning here skips the detach path below.
						return;
					}
				}
			}

			// Reached when there is no device, no router card host, or no card. The parameter is
			// detached from whatever it is attached to, if anything.
			var parameter = ClearAttentionLedsParameter.Parameter;
			if (parameter != null)
			{
				parameter.Detach(ClearAttentionLedsParameter);
			}
		}

		/// <summary>
		/// The MEF export lets composition find the Builder, which makes one controller per device
		/// index on a port.
		/// </summary>
		[Export(typeof(IControlsIndexedDevice))]
		private class Builder : IControlsIndexedDevice
		{
			void IControlsIndexedDevice.ProcessDeviceIndexOnPort(
				PrimaryMadiPortDriver port,
				DeviceCollection devices,
				int deviceIndex)
			{
				new RackAttentionLedsController(port, devices, deviceIndex);
			}
		}
	}
}
