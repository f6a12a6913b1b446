/*
 * A shared, exported part that advertises one device classification and builds DeviceDriver
 * instances. The classification comes from the DeviceClassificationAttribute on DeviceDriver. Each
 * driver it creates is given the host and the imported recorder factory.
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
    class LiveRecorderDeviceDriverFactory : ICreatesDeviceDrivers
    {
        private readonly Recorder.Factory recorderFactory;
        [ImportingConstructor]
        private LiveRecorderDeviceDriverFactory(Recorder.Factory recorderFactory)
        {
            this.recorderFactory = recorderFactory;
        }

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get
            {
                var type = typeof (DeviceDriver);
                // A new single-entry dictionary is built on every read of the property.
                var devsDic = new Dictionary<Classification, Type>
                    {{type.GetAttribute<DeviceClassificationAttribute>(false).Classification, type}};
                return devsDic;
            }
        }

        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type type, IHostsDevices sandIo, int i)
        {
            // A null type is treated as DeviceDriver; any other type throws. The last parameter is
            // not used.
            if (type != null && type != typeof(DeviceDriver))
                throw new NotSupportedException($"Live Recorder DeviceDriver factory does not support {type}");
            return new DeviceDriver(sandIo, recorderFactory);
        }
    }
}
