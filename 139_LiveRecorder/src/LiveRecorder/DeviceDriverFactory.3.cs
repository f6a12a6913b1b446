/*
 * Exports a single shared factory, created through MEF, that tells the host which device
 * classification it handles and builds drivers for it. The classification is read from the
 * DeviceClassificationAttribute on DeviceDriver. Every driver it creates receives the
 * Recorder.Factory that MEF injected into this factory.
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
	[Export]
	internal class DeviceDriverFactory : ICreatesDeviceDrivers
	{
		readonly Recorder.Factory recorderFactory;

		[ImportingConstructor]
		private DeviceDriverFactory(Recorder.Factory recorderFactory) {
            this.recorderFactory = recorderFactory;
		}
        
        /// <summary>
        /// A new single-entry dictionary is built on every read, mapping DeviceDriver's
        /// classification to the DeviceDriver type.
        /// </summary>
        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications {
            get {
                var driverType = typeof(DeviceDriver);
                return new Dictionary<Classification, Type>
                           {
                               { driverType.GetAttribute<DeviceClassificationAttribute>(false).Classification, driverType }
                           };
            }
        }

        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host, int index)
		{
            // A null driverType counts as a request for the default DeviceDriver; any other type
            // throws.
            if (driverType!=null && driverType != typeof(DeviceDriver)) {
                throw new NotSupportedException(string.Format("Live Recorder DeviceDriver factory does not support {0}", driverType));
            }
            return new DeviceDriver(host, this.recorderFactory);
		}
	}
}
