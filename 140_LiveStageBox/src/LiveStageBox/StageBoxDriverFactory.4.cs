using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.LiveStageBox;
using PRIRORA.Madi;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.Midi;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;

namespace LiveStageBox
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TalbeVik.IO;
    using PRIRORA.UtilsLib;
    using PRIRORA.IOCard;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik;
    using PRIRORA.SolraLor;

    /// <summary>
    /// The factory is exported both as the interface and as its own type, because StageBoxDetector
    /// imports the concrete class.
    /// </summary>
    [Export(typeof(ICreatesDeviceDrivers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class StageBoxDriverFactory : ICreatesDeviceDrivers
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StageBoxDriverFactory"/> class.
        /// </summary>
        public StageBoxDriverFactory()
        {
        }

        #endregion // Constructors

        /// <summary>
        /// Constructor funcs for all supported devices.
        /// </summary>
        private static readonly Dictionary<Type, Func<IHostsDevices, UInt16, LiveStageBoxDriver>> driverConstructors =
            new Dictionary<Type, Func<IHostsDevices, UInt16, LiveStageBoxDriver>>
                {
                    { typeof(D3232DeviceDriver), (d, i) => new D3232DeviceDriver(d, i) },
                    { typeof(Ml3232DeviceDriver), (d, i) => new Ml3232DeviceDriver(d, i) },
                    { typeof(MlI32DeviceDriver), (d, i) => new MlI32DeviceDriver(d, i) },
                    { typeof(MlO32DeviceDriver), (d, i) => new MlO32DeviceDriver(d, i) }
                };

        /// <summary>
        /// Map of supported devices.
        /// </summary>
        private static readonly Dictionary<Classification, Type> supportedClassifications =
            driverConstructors.Keys.ToDictionary(t => t.GetAttribute<DeviceClassificationAttribute>(false).Classification, t => t);

        #region ICreatesDeviceDrivers Members

        /// <summary>
        /// Gets a array of all supported device configurations and the corresponding device type
        /// this factory is able to create.
        /// </summary>
        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            get
            {
                // The keys come from each driver type's DeviceClassificationAttribute. A missing
                // attribute or a duplicate classification makes the static initialiser throw.
                return supportedClassifications;
            }
        }

        /// <summary>
        /// Creates a DeviceDriver for a specific device Type.
        /// </summary>
        /// <param name="deviceType">The device Type.</param>
        /// <param name="host">The host the device is attached to.</param>
        /// <param name="index">The device's index on the host.</param>
        /// <returns>The DeviceDriver associated with the requested device Type, null if this
        /// factory is unable to create the device.</returns>
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type deviceType, IHostsDevices host, int index)
        {
            // This dereferences host before any check, so a null host throws here.
            LiveStageBoxDriver.StageBoxTrace.TraceEvent(TraceEventType.Verbose, 0, "Factory.CreateDeviceDriver \"{0}\" on {1}.", deviceType, host.Id);

            // An unknown type throws instead of returning null, so callers can tell an unsupported
            // type apart from a failed construction.
            if (!driverConstructors.ContainsKey(deviceType))
            {
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", deviceType));
            }

            try
            {
                // The index is narrowed to 16 bits without a check, so values above 65535 wrap
                // around. Any exception from a driver constructor results in null rather than
                // being passed on.
                return driverConstructors[deviceType](host, (UInt16)index);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion // ICreatesDeviceDrivers Members

        /// <summary>
        /// Gets the string representation of the instance.
        /// </summary>
        /// <returns>A string that represents the instance.</returns>
        public override string ToString()
        {
            return "StageBox driver factory";
        }
    }
}
