/*
 * A shared, MEF-exported factory that advertises one classification, read from DeviceDriver's
 * DeviceClassificationAttribute. It builds DeviceDriver instances wired to the imported
 * Recorder.Factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.LiveRecorder
{
	[Export(typeof(ICreatesDeviceDrivers)), PartCreationPolicy(CreationPolicy.Shared)]
	internal class DeviceDriverFactory : ICreatesDeviceDrivers
	{
		private readonly Recorder.Factory recorderFactory;

		[ImportingConstructor]
		private DeviceDriverFactory(Recorder.Factory recorderFactory)
		{
			this.recorderFactory = recorderFactory;
		}

		Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
		{
			get
			{
				// A new dictionary is built on every read of this property.
				Type type = typeof(DeviceDriver);
				return new Dictionary<Classification, Type> {
					{ type.GetAttribute<DeviceClassificationAttribute>(false).Classification, type }
				};
			}
		}

		DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host,
			int index)
		{
			// A null driverType is accepted and treated as DeviceDriver. The index argument is not
			// used.
			if (driverType != null && driverType != typeof(DeviceDriver))
				throw new NotSupportedException($"Live Recorder DeviceDriver factory does not support {driverType}");

			return new DeviceDriver(host, this.recorderFactory);
		}
	}
}
