/*
 * Drives the DAC gain of the device at one slot of a device collection. UpdateFromDevices looks up
 * the settings whose Index matches the slot. Settings that expose a DAC array store it and update
 * validity and hardware; anything else disconnects the function. Validity follows the device's
 * signal flows: Receives makes the host master with input Ok, and Sends makes output Ok. A master
 * writes the current value to every DAC, while a non-master takes gain values from network
 * settings events.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl.Functions;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace RouterCard.GenericControl
{
	/// <summary>
	/// Controls the DAC gain of the device at a given index of a device collection and follows changes to that device's settings.
	/// </summary>
	internal sealed class PortDacGainFunction : MultiDacGainFunction
	{
		/// <summary>
		/// The name uses the one-based index, so device index 2 gives PortDacGain3.
		/// </summary>
		public PortDacGainFunction(PRIRORA.NetworkTypes.AssignerRegularity scheme, int number, int offset, DeviceCollection devices, int deviceIndex) : base("PortDacGain" + (deviceIndex + 1).ToString(), scheme, number, offset)
		{
			this.devices = devices;
			this.deviceIndex = deviceIndex;

			this.devices.CollectionChanged += OnCollectionChanged;
			this.devices.SettingsChanged += OnSettingsChanged;

			UpdateFromDevices();
		}

		private DeviceDriverBase Device
		{
			get
			{
				return devices.GetDevice(deviceIndex);
			}
		}

		private bool HostIsMasterOfManagedDevice
		{
			get
			{
				return hostIsMasterOfManagedDevice;
			}

			set
			{
				hostIsMasterOfManagedDevice = value;
			}
		}

		private void OnCollectionChanged(object sender, EventArgs e)
		{
			UpdateFromDevices();
		}

		private void OnSettingsChanged(object sender, SettingsEventArgs e)
		{
			if (e.DeviceIndex != deviceIndex)
			{
				return;
			}

			if (e.Settings is DeviceSettings _settings)
			{
				// Validity is recomputed only when the settings carry a HostHasRx or HostHasTx
				// value.
				if (_settings.HostHasRx.HasValue || _settings.HostHasTx.HasValue)
				{
					UpdateValidity();
				}
			}

			// When the host is master its own value leads, so gain reported from the network is
			// not applied.
			if (HostIsMasterOfManagedDevice)
			{
				return;
			}

			DacSettings _dacSettings = e.Settings as DacSettings;
			if (_dacSettings is not null)
			{
				SetValue(new PRIRORA.NetworkTypes.RealValueEventArgs(_dacSettings.Gain), false, FunctionNewValueOrigin.Network);
				return;
			}

			IHasDacSettings _panelSettings = e.Settings as IHasDacSettings;
			if (_panelSettings is not null)
			{
				DacSettings[] _panels = _panelSettings.Dacs;
				// A null or empty DAC array leaves the current value unchanged.
				if (_panels is not null && _panels.Length > 0)
				{
					double _gain = _panels[0].Gain; // Gain is assumed equal across all panel DACs.
					SetValue(new PRIRORA.NetworkTypes.RealValueEventArgs(_gain), false, FunctionNewValueOrigin.Network);
				}
			}
		}

		private void UpdateFromDevices()
		{
			// Settings are matched by their Index property, not by position, and a null Index
			// never matches.
			DeviceSettings _deviceSettings = devices.Settings().FirstOrDefault(HasDeviceIndex);

			if (_deviceSettings is not null)
			{
				IHasDacSettings _panelSettings = _deviceSettings as IHasDacSettings;
				if (_panelSettings is not null)
				{
					// The DAC array and the master flag, set inside UpdateValidity, must both be
					// current before UpdateHardware, which returns early without them.
					DacsSettings = _panelSettings.Dacs;
					UpdateValidity();
					UpdateHardware();
					return;
				}
				// Otherwise is not a device we can process.
			}

			Disconnect();
		}

		private void UpdateValidity()
		{
			UpdateInputValidity();
			UpdateOutputValidity();
		}

		private void UpdateInputValidity()
		{
			DeviceDriverBase _device = Device;
			// A missing device or one without the Receives flag makes the host non-master, so
			// hardware writes and input are disabled.
			HostIsMasterOfManagedDevice = _device is not null && _device.SignalFlows.HasFlag(PRIRORA.SolraLor.SignalFlows.Receives);
			PRIRORA.NetworkTypes.InputValidity _validity = HostIsMasterOfManagedDevice ? PRIRORA.NetworkTypes.InputValidity.Ok : PRIRORA.NetworkTypes.InputValidity.NotConnected;
			GenericAssignerFunction.SetInputValidity(_validity, true);
		}

		private void UpdateOutputValidity()
		{
			DeviceDriverBase _device = Device;
			PRIRORA.NetworkTypes.OutputValidity _validity = (_device is not null && _device.SignalFlows.HasFlag(PRIRORA.SolraLor.SignalFlows.Sends)) ? PRIRORA.NetworkTypes.OutputValidity.Ok : PRIRORA.NetworkTypes.OutputValidity.NotConnected;
			GenericAssignerFunction.SetOutputValidity(_validity, true);
		}

		private void Disconnect()
		{
			DacsSettings = null;
			HostIsMasterOfManagedDevice = false;

			// All validity is cleared and the function is reset, so a slot without DAC settings
			// shows nothing.
			GenericAssignerFunction.SetValidity(false);
			Reset();
		}

		protected override void UpdateHardware()
		{
			// Only a master host writes gain to the device.
			if (!HostIsMasterOfManagedDevice)
			{
				return;
			}

			DacSettings[] _settings = DacsSettings;
			if (_settings is null)
			{
				return;
			}

			DeviceDriverBase _device = Device;
			if (_device is null)
			{
				return;
			}

			// One settings object holding only Gain is applied to each DAC index; with four DACs,
			// ApplySettings runs for indices 0 to 3.
			DacSettings _dacSettings = new DacSettings
			{
				Gain = CurrentRealValue.RealValue,
			};
			for (int _i = 0; _i < _settings.Length; _i++)
			{
				_device.ApplySettings(_i, _dacSettings);
			}
		}

		private bool HasDeviceIndex(DeviceSettings settings)
		{
			int? _index = settings.Index;
			// A null index compared with deviceIndex gives false.
			return _index == deviceIndex;
		}

		private readonly DeviceCollection devices;

		private readonly int deviceIndex;

		private bool hostIsMasterOfManagedDevice;

		[Export(typeof(IControlsIndexedDevice))]
		private class Factory : IControlsIndexedDevice
		{
			public Factory()
			{
			}

			void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver portDriver, DeviceCollection devices, int deviceIndex)
			{
				// The cast throws InvalidCastException if the port driver is not a MadiPortDriver.
				PRIRORA.NetworkTypes.AssignerRegularity _scheme;
				int _number;
				int _offset;
				((MadiPortDriver)portDriver).GetAssignerFunctionArguments(out _scheme, out _number, out _offset);

				new PortDacGainFunction(_scheme, _number, _offset, devices, deviceIndex);
			}
		}
	}
}
