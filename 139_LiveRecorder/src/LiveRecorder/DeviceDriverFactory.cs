/*
 * Exposes one shared MEF part that reports the single device classification it handles, read from
 * the DeviceClassificationAttribute on DeviceDriver, and builds DeviceDriver instances on request.
 * The imported Recorder.Factory is kept for the part's lifetime and handed to every driver it
 * creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.LiveRecorder;
using PRIRORA.UtilsLib;

namespace LiveRecorder
{
    /// <summary>
    /// Provides an MEF Export to create necessary device drivers.
    /// Should not be referenced except through MEF.
    /// 
    /// See <see cref="DeviceDriver">LiveRecorder.DeviceDriver</see>'s class
    /// documentation for detailed information.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    class DeviceDriverFactory : ICreatesDeviceDrivers
    {
        readonly Recorder.Factory recorderFactory;

        [ImportingConstructor]
        private DeviceDriverFactory(Recorder.Factory recorderFactory)
        {
            this.recorderFactory = recorderFactory;
        }

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get
            {
                var deviceDriverType = typeof(DeviceDriver);
                // Reading the classification from DeviceDriver's attribute keeps the advertised
                // key in step with the driver type. A new dictionary is built on each get.
                var classification = AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(deviceDriverType, false).Classification;
                return new Dictionary<Classification, Type>()
                {
                    { classification, deviceDriverType }
                };
            }
        }

        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(
            Type driverType, IHostsDevices host, int deviceId)
        {
            // A null driverType is accepted and treated as DeviceDriver, and any other type
            // throws. deviceId is not used.
            if (driverType != null && driverType != typeof(DeviceDriver))
                throw new NotSupportedException(string.Format("Live Recorder DeviceDriver factory does not support {0}", driverType));

            return new DeviceDriver(host, this.recorderFactory);
        }
    }
}
