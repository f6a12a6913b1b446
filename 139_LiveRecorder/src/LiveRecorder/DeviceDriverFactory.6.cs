/*
 * Exports one shared MEF factory for live recorder device drivers. It reports the single
 * classification it handles, read from the DeviceDriver type's attribute, and builds DeviceDriver
 * instances that each get the host and the injected Recorder.Factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.LiveRecorder;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace LiveRecorder
{
    [Export(typeof(ICreatesDeviceDrivers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DeviceDriverFactory : ICreatesDeviceDrivers
    {
        private readonly Recorder.Factory recorderFactory;

        [ImportingConstructor]
        private DeviceDriverFactory(Recorder.Factory recorderFactory)
        {
            this.recorderFactory = recorderFactory;
        }


        Dictionary<Classification, System.Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get
            {
                var driverType   = typeof(DeviceDriver);
                // DeviceDriver must carry this attribute, since its Classification is read below
                // without a null check.
                var classificationAttribute  = driverType.GetAttribute<DeviceClassificationAttribute>(false);
                // A new dictionary is built on every get, so callers cannot alter shared state
                // through it.
                return new Dictionary<Classification, System.Type>
                {
                    { classificationAttribute.Classification, driverType  },
                };
            }
        }


        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(System.Type deviceType, IHostsDevices host, int id)
        {
            var driverType = typeof(DeviceDriver);
            // A null deviceType is accepted and treated as DeviceDriver; any other type throws.
            if (deviceType != null && deviceType != driverType )
                throw new NotSupportedException(string.Format("Live Recorder DeviceDriver factory does not support {0}", deviceType));
            return new DeviceDriver(host, this.recorderFactory );
        }
    }
}
