using System;
using SolteRen;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Represents an object that constructs <see cref="ConnectedDeviceIOModule"/> instances.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    /// <seealso crf="ConnectedDeviceIOModule"/>
    public abstract class DeviceDriverFactory
    {
        /// <summary>
        /// The classification of the device driver type that is supported by the factory.
        /// </summary>
        /// <value>
        /// Value is never <c>null</c>.
        /// </value>
        public abstract DanteDeviceClassification DeviceClassification { get; }

        /// <summary>
        /// The type of device driver that is supported by the factory.
        /// </summary>
        /// <value>
        /// Value is never <c>null</c>.
        /// </value>
        /// <seealso cref="DanteDeviceDriver"/>
        public abstract Type DeviceType { get; }

        /// <summary>
        /// Builds a device driver of the type indicated by <see cref="DeviceType"/>.
        /// </summary>
        /// <param name="host">
        /// Device host device driver will be added to.
        /// This cannot be <c>null</c>.
        /// </param>
        /// <param name="indexOnHost">
        /// The integer index to be assigned to the device driver.
        /// </param>
        /// <returns>
        /// Returns an initialised device driver.
        /// Device cannot be <c>null</c>.
        /// </returns>
        protected internal abstract DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost);

        /// <summary>
        /// Maps a Dante Device ID to a DeviceDriver ID so a 
        /// Device Driver can be fetched from the device collection.
        /// </summary>
        /// <returns>Returns a string device id.</returns>
        public virtual string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
        {
            // By default the mapping is delegated to the driver's static conversion; overriding it
            // changes how drivers are found in the device collection.
            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(danteDeviceId);
        }
    }
}
