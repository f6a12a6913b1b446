/*
 * Supplies a shared, MEF-exported factory that advertises one driver type, DeviceDriver, keyed by
 * the classification read from that type's DeviceClassificationAttribute, and builds drivers of
 * that type. The recorder factory injected at construction is passed to every driver it creates,
 * so all drivers share it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.LiveRecorder;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;
namespace LiveRecorder
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ICreatesDeviceDrivers))]
	internal class DeviceDriverFactory : ICreatesDeviceDrivers
	{
		private readonly Recorder.Factory recorderFactory;

		[ImportingConstructor]
		private DeviceDriverFactory (Recorder.Factory recorderFactory)
		{
			this.recorderFactory = recorderFactory;
		}

		Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
		{
			get
			{
				Type type = typeof(DeviceDriver);
				return new Dictionary<Classification, Type>
				{
					{ type.GetAttribute<DeviceClassificationAttribute> (false).Classification, type }
				};
			}
		}

		DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver (Type driverType, IHostsDevices host, int deviceNumber)
		{
			// A null driver type is accepted as a request for the default DeviceDriver; any other
			// type throws NotSupportedException.
			if (driverType != null && driverType != typeof(DeviceDriver))
			{
				throw new NotSupportedException (string.Format ("Live Recorder DeviceDriver factory does not support {0}", driverType));
			}
			return new DeviceDriver (host, this.recorderFactory);
		}
	}
}
