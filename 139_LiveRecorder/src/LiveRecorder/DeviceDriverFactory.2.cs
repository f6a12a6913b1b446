namespace LiveRecorder
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.IODevice;
    using PRIRORA.LiveRecorder;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RehearseMode;
    using System.ComponentModel.Composition;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// This type is intended to be a MEF export of the interface <b>ICreatesDeviceDrivers</b> in IODevice.
    /// Import instances of this type in the MEF composition to add DeviceDriver instances into the
    /// system for the LiveRecorder Device.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]    
    internal class DeviceDriverFactory: ICreatesDeviceDrivers
    {
        /// <summary>
        /// The factory used by the DeviceDrivers created by this instance to build recorders.
        /// </summary>
        private readonly Recorder.Factory recorderFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDriverFactory"/> class with a recorder
        /// factory so that each DeviceDriver created in CreateDeviceDriver shares the same factory.
        /// </summary>
        /// <param name="recorderFactory">The factory used by the DeviceDrivers created by this instance.</param>
        [ImportingConstructor]
        private DeviceDriverFactory(Recorder.Factory recorderFactory)
        {
            // save off the recorder factory
            this.recorderFactory = recorderFactory;
        }

        /// <summary>
        /// Gets the dictionary of supported device classifications that map to MEF DeviceDriver types.
        /// </summary>
        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get
            {
                Type t = typeof(DeviceDriver);
                // The classification key is read from the DeviceClassificationAttribute on
                // DeviceDriver itself, so the map always holds exactly one entry; a new dictionary
                // is built on every read, so callers may change it without affecting this factory.
                return new Dictionary<Classification, Type> { { AttributeHelpers.GetAttribute<DeviceClassificationAttribute>(t, false).Classification, t } };
            }
        }

        /// <summary>
        /// Create device driver instances to add to the list of providers for the service.
        /// </summary>
        /// <param name="driverType">The type of <see cref="DeviceDriverBase"/> to create.</param>
        /// <param name="host">The context in which to create the device driver.</param>
        /// <param name="configurationLine">Not used by this factory.</param>
        /// <returns>A device driver instance.</returns>
        /// <exception cref="NotSupportedException">The driverType parameter does not match the type created.</exception>
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host, int configurationLine)
        {
            // A null driverType is accepted and treated as a request for DeviceDriver; only a
            // non-null, different type is rejected.
            if ((driverType != null) && (driverType != typeof(DeviceDriver)))
            {
                // The exception message names the requested type so a misrouted classification can
                // be traced to its caller.
                throw new NotSupportedException(string.Format("Live Recorder DeviceDriver factory does not support {0}", driverType));
            }

            // Create the device driver instance with the shared recorder factory.
            return new DeviceDriver(host, this.recorderFactory);
        }
    }
}
