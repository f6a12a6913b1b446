/*
 * Supplies MEF-composed creation of Live Recorder device drivers: it reports the one
 * classification it handles and builds each DeviceDriver with the shared, imported recorder
 * factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LiveRecorder;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace LiveRecorder
{
	[PartCreationPolicy (CreationPolicy.Shared)]
	[Export]
	class DriverFactory: ICreatesDeviceDrivers
	{
		private readonly Recorder.Factory recorderFactory;

		[ImportingConstructor]
		DriverFactory (Recorder.Factory recorderFactory)
		{
			this.recorderFactory = recorderFactory;
		}

		Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
		{
			get
			{
				var ldType = typeof(DeviceDriver);
				// The key is read from DeviceDriver's DeviceClassificationAttribute, so the
				// dictionary always holds exactly one entry mapping that classification to
				// DeviceDriver.
				return new Dictionary<Classification, Type>
				{
					{ldType.GetAttribute<DeviceClassificationAttribute>(false).Classification, ldType}
				};
			}
		}

		DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver (Type driverType, IHostsDevices environment, int settingsIndex)
		{
			// A null driver type is treated as a request for the default DeviceDriver; any other
			// type throws.
			if ((driverType != null) && (driverType != typeof(DeviceDriver)))
			{
				throw new NotSupportedException (String.Format("Live Recorder DeviceDriver factory does not support {0}", driverType));
			}

			return new DeviceDriver(environment, this.recorderFactory);
		}
	}
}
