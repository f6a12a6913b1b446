/*
 * Exposes, through MEF composition, one shared factory that advertises a single device
 * classification and creates DeviceDriver instances for it. The container supplies the
 * Recorder.Factory through the private importing constructor, and every driver created is given
 * that same factory along with its host.
 */
namespace LiveRecorder
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.IODevice;
    using PRIRORA.LiveRecorder;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RehearseMode;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The factory class for supplying access to this DeviceDriver.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class DeviceDriverFactory : ICreatesDeviceDrivers
    {
        #region Fields

        private readonly Recorder.Factory recorderFactory;

        #endregion

        #region Constructors

        [ImportingConstructor]
        private DeviceDriverFactory(Recorder.Factory recorderFactory)
        {
            this.recorderFactory = recorderFactory;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The map is built anew on each read from the DeviceClassificationAttribute declared on
        /// DeviceDriver itself, so it holds exactly one entry, mapping that classification to
        /// DeviceDriver.
        /// </summary>
        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get
            {
                var type = typeof(DeviceDriver);
                var deviceClassAttr = type.GetAttribute<DeviceClassificationAttribute>(false);
                return new Dictionary<Classification, Type> { { deviceClassAttr.Classification, type } };
            }
        }

        #endregion

        #region Methods

        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host, int deviceNumber)
        {
            // A null driverType is accepted and treated as a request for DeviceDriver; any other
            // type is rejected.
            if (driverType != null && driverType != typeof(DeviceDriver))
            {
                throw new NotSupportedException($"Live Recorder DeviceDriver factory does not support {driverType}");
            }

            return new DeviceDriver(host, this.recorderFactory);
        }

        #endregion
    }
}
