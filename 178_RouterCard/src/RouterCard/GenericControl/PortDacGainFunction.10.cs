/*
 * Builds one DAC gain assigner function for each device index on a port, via a MEF-exported
 * provider. Each function binds to one slot of a device collection, listens to the collection's
 * change and settings events, and syncs from the collection once when it is built. When the slot's
 * settings carry DAC data, the function copies them, recomputes input and output validity from the
 * device's signal flows, and pushes its gain to the device. If no such settings exist, it
 * invalidates itself and resets. The cached master flag sets the direction: when true, the current
 * gain is written to every DAC; when false, gain reported by the device is taken as the value.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.RouterCard.GenericControl.Functions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace RouterCard.GenericControl
{
	sealed class PortDacGainFunction : MultiDacGainFunction
	{
		//=========================================================================================
		// nested types
		//-----------------------------------------------------------------------------------------

		[Export(typeof(IControlsIndexedDevice))]
		sealed class PortDacGainFunctionProvider : IControlsIndexedDevice
		{
			/// <summary>
			/// The instance is not stored here; it stays reachable only through the handlers it
			/// attaches to the device collection.
			/// </summary>
			void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port, DeviceCollection devices, int deviceIndex)
			{
				AssignerRegularity regularity;
				int firstArgument;
				int secondArgument;

				PRIRORA.BulkIO.GenericControl.Extensions.GetAssignerFunctionArguments(port, out regularity, out firstArgument, out secondArgument);

				new PortDacGainFunction(regularity, firstArgument, secondArgument, devices, deviceIndex);
			}
		}

		//=========================================================================================
		// private fields
		//-----------------------------------------------------------------------------------------

		readonly DeviceCollection devices;
		readonly int 			  deviceIndex;
		/// <summary>
		/// Only UpdateInputValidity and Invalidate change this flag, and it gates both the hardware
		/// write and the adoption of incoming gain.
		/// </summary>
		bool 					  hostIsMaster;

		//=========================================================================================
		// constructors
		//-----------------------------------------------------------------------------------------

		public PortDacGainFunction(AssignerRegularity regularity, int firstArgument
		                                              , int secondArgument
		                                              , DeviceCollection deviceCollection
		                                              , int index) 
			: base("PortDacGain" + (index + 1), regularity, firstArgument, secondArgument)
		{
			devices     = deviceCollection;
			deviceIndex = index;			

			devices.CollectionChanged += OnCollectionChanged;
			devices.SettingsChanged   += OnSettingsChanged;

			// The initial sync makes the function reflect devices that already exist before any
			// event arrives.
			UpdateFromDevices();
		}

		//=========================================================================================
		// private prperties
		//-----------------------------------------------------------------------------------------

		DeviceDriverBase ManagedDevice
		{
			get
			{
				return devices.GetDevice(deviceIndex);
			}
		}

		bool HostIsMasterOfManagedDevice
		{
			get
			{
				return hostIsMaster;
			}
			set
			{
				hostIsMaster = value;
			}
		}

		//=========================================================================================
		// private eventhandler

		void OnCollectionChanged(object sender, EventArgs e)
		{
			UpdateFromDevices();
		}

		void OnSettingsChanged(object sender, SettingsEventArgs e)
		{
			// Only events for this function's slot are handled.
			if (e.DeviceIndex != deviceIndex)
			{
				return;
			}

			var deviceSettings = e.Settings as DeviceSettings;

			// Validity is recomputed only when the settings carry a HostHasRx or HostHasTx value,
			// which also refreshes the master flag checked next.
			if (deviceSettings != null &&
			   (deviceSettings.HostHasRx.HasValue || deviceSettings.HostHasTx.HasValue))
			{
				UpdateValidity();
			}

			// While the host is master, gain reported by the device is ignored.
			if (HostIsMasterOfManagedDevice)
			{
				return;
			}

			// A single DacSettings gain takes priority; otherwise the first entry of a DAC array
			// supplies the value, and a null or empty array leaves the value unchanged.
			var dacSettings = e.Settings as DacSettings;

			if (dacSettings != null)
			{
				SetValue(new RealValueEventArgs(dacSettings.Gain));
				return;
			}

			var hasDacSettings = e.Settings as IHasDacSettings;

			if (hasDacSettings != null)
			{
				var dacs = hasDacSettings.Dacs;

				if (dacs != null &&
				    dacs.Length > 0)
				{
					var gain = dacs[0].Gain;

					SetValue(new RealValueEventArgs(gain));
				}
			}
		}

		//=========================================================================================
		// private methods
		//-----------------------------------------------------------------------------------------

		void UpdateFromDevices()
		{
			var allSettings = devices.Settings();
			// No matching settings, or settings without DAC data, both end in Invalidate.
			var settings    = allSettings.FirstOrDefault(IsManagedDeviceSettings);

			if (settings != null)
			{
				var hasDacSettings = settings as IHasDacSettings;

				if (hasDacSettings != null)
				{
					DacsSettings = hasDacSettings.Dacs;

					// Validity must be updated before UpdateHardware, because it sets the master
					// flag that decides whether the write happens.
					UpdateValidity();

					UpdateHardware();

					return;
				}
			}

			Invalidate();
		}

		void UpdateValidity()
		{
			UpdateInputValidity();
			UpdateOutputValidity();
		}


		void UpdateInputValidity()
		{
			var device = ManagedDevice;

			// For example, a device flagged Slave makes the host master and gives AllParameters; a
			// null device, or one without that flag, gives StreamInformation.
			HostIsMasterOfManagedDevice = device != null &&
									      device.SignalFlows.HasFlag(SignalFlows.Slave);

			var inputValidity = HostIsMasterOfManagedDevice ? InputValidity.AllParameters : InputValidity.StreamInformation;

			GenericAssignerFunction.SetInputValidity(inputValidity, true);
		}

		void UpdateOutputValidity()
		{
			var device = ManagedDevice;

			// Output validity depends only on the Master flag and leaves the cached master flag
			// untouched.
			var outputValidity = device != null &&
									 device.SignalFlows.HasFlag(SignalFlows.Master) ? OutputValidity.AllParameters : OutputValidity.StreamInformation;

			GenericAssignerFunction.SetOutputValidity(outputValidity, true);
		}

		void Invalidate()
		{
			// Clearing the flag makes later UpdateHardware calls return early.
			DacsSettings              = null;
			HostIsMasterOfManagedDevice = false;

			GenericAssignerFunction.SetValidity(false);
			Reset();
		}

		protected override void UpdateHardware()
		{
			if (!HostIsMasterOfManagedDevice)
			{
				return;
			}

			var dacs = DacsSettings;

			if (dacs == null)
			{
				return;
			}

			var device = ManagedDevice;

			if (device == null) 
			{
				return;
			}

			// The same gain is applied to each DAC index from 0 to Length - 1; for example, four
			// DACs give four ApplySettings calls with identical gain.
			var dacSettings = new DacSettings {Gain = CurrentRealValue.RealValue};

			for (var i = 0; i < dacs.Length; i++)
			{
				device.ApplySettings(i, dacSettings);
			}
		}

		bool IsManagedDeviceSettings(DeviceSettings settings)
		{
			var index = settings.Index;

			// A null Index defaults to 0, so the HasValue test stops a missing index from matching
			// device index 0.
			return index.GetValueOrDefault() == deviceIndex && index.HasValue;
		}
	}
}
