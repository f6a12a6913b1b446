/*
 * Exports one shared factory that offers a single device driver type, keyed by the classification
 * read from that type's DeviceClassificationAttribute. When asked, it builds instances of that
 * type and passes each new driver the host and the recorder factory injected at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace PRIRORA.LiveRecorder
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal class CommandTypeDirectoryManager : ICreatesDeviceDrivers
	{
		private readonly Recorder.Factory recorderFactory;

		[ImportingConstructor]
		private CommandTypeDirectoryManager(Recorder.Factory recorderFactory)
		{
			this.recorderFactory = recorderFactory;
		}

		Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
		{
			get
			{
				Type driverType = typeof(DeviceDriver);
				return new Dictionary<Classification, Type>
				{
					{ AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(driverType, false).Classification, driverType }
				};
			}
		}

		DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host, int deviceIndex)
		{
			// A null type counts as a request for the default driver, and any other type except
			// DeviceDriver throws; deviceIndex is not used.
			if (driverType != null && driverType != typeof(DeviceDriver))
			{
				throw new NotSupportedException(string.Format("Live Recorder DeviceDriver factory does not support {0}", driverType));
			}
			return new DeviceDriver(host, recorderFactory);
		}
	}
}
