/*
 * Registers with the composition container a single shared factory that builds Live Recorder
 * device drivers, with the recorder factory supplied through constructor import. It advertises
 * exactly one supported device type, DeviceDriver, keyed by the classification declared on that
 * type's attribute. Every driver it creates receives the same injected recorder factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.LiveRecorder;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace LiveRecorder
{
	/// <summary>
	/// The shared creation policy makes the container give every importer the same factory
	/// instance.
	/// </summary>
	[Export(typeof(PRIRORA.IODevice.ICreatesDeviceDrivers)),
	PartCreationPolicy(CreationPolicy.Shared)]
	internal class DeviceFactory : PRIRORA.IODevice.ICreatesDeviceDrivers
	{
		[ImportingConstructor]
		private DeviceFactory(Recorder.Factory recorderFactory)
		{
			this.recorderFactory = recorderFactory;
		}

		private readonly Recorder.Factory recorderFactory;

		Dictionary<Classification, Type> PRIRORA.IODevice.ICreatesDeviceDrivers.SupportedClassifications 
		{
			get 
			{
				Type deviceType = typeof(DeviceDriver);

				// Built anew on each read, mapping the classification from DeviceDriver's
				// DeviceClassificationAttribute to that type.
				return new Dictionary<Classification, Type>
				{
					{ AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(deviceType, false).Classification,
					deviceType }
				};
			}
		}

		PRIRORA.IODevice.DeviceDriverBase PRIRORA.IODevice.ICreatesDeviceDrivers.CreateDeviceDriver(Type deviceType, PRIRORA.IODevice.IHostsDevices host, int deviceId)
		{
			// A null type is treated as a request for DeviceDriver, while any other type throws.
			if (deviceType != null && deviceType != typeof(DeviceDriver))
			{
				throw new NotSupportedException(string.Format("Live Recorder DeviceDriver factory does not support {0}", deviceType));
			}

			return new DeviceDriver(host, this.recorderFactory);
		}
	}
}
