/*
 * Creates stage box drivers from a driver type. A static table maps each of the four driver types
 * to a delegate that builds it from a host and a chain index. The classification table is built
 * from the same keys by reading each type's DeviceClassificationAttribute, so any type added to
 * the constructor table is also advertised by classification. The class is exported both as
 * ICreatesDeviceDrivers and as itself with a shared creation policy, so the container hands out
 * one instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using Classification = PRIRORA.NetworkTypes.IODevice.Classification;

namespace LiveStageBox
{
    [Export(typeof (ICreatesDeviceDrivers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class DeviceDriverFactory : ICreatesDeviceDrivers
    {
        #region Constants and Fields

       
        /// <summary>
        /// The keys of this table define which driver types the factory can build, and it also
        /// feeds supportedClassifications.
        /// </summary>
        private static readonly Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDriver>> constructors =
            new Dictionary<Type, Func<IHostsDevices, ushort, StageBoxDriver>>
                {
                    {typeof (D3232DeviceDriver), (host, indexInChain) => new D3232DeviceDriver(host, indexInChain)},
                    {typeof (Ml3232DeviceDriver), (host, indexInChain) => new Ml3232DeviceDriver(host, indexInChain)},
                    {typeof (MlI32DeviceDriver), (host, indexInChain) => new MlI32DeviceDriver(host, indexInChain)},
                    {typeof (MlO32DeviceDriver), (host, indexInChain) => new MlO32DeviceDriver(host, indexInChain)}
                };

        
        /// <summary>
        /// This depends on constructors already being set, which holds because static field
        /// initializers run in the order they are declared. ToDictionary throws during type
        /// initialisation if two driver types carry the same classification.
        /// </summary>
        private static readonly Dictionary<Classification, Type> supportedClassifications =
            constructors.Keys.ToDictionary(type => type.GetAttribute<DeviceClassificationAttribute>(false).Classification, type => type);

        #endregion

        #region Explicit Interface Methods

        Dictionary<Classification, Type> ICreatesDeviceDrivers.SupportedClassifications
        {
            
            get { return supportedClassifications; }
        }

        /// <summary>
        /// A type that is not in the table throws NotSupportedException, while an exception thrown
        /// inside a driver's constructor is caught and reported as a null result.
        /// </summary>
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type driverType, IHostsDevices host, int index)
        {
            if (!constructors.ContainsKey(driverType))
            {
                throw new NotSupportedException(string.Format("Stage box driver factory does not support {0}", driverType));
            }

            try
            {
                // The cast to ushort is unchecked by default, so an index of 65536 becomes 0 and
                // an index of -1 becomes 65535.
                var deviceDriver = constructors[driverType](host, (ushort) index);

                return deviceDriver;
            }
            
            catch (Exception)
            {
                // Callers see a null driver instead of the exception, and the exception's details
                // are discarded.
                return null;
            }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return "StageBox driver factory";
        }

        #endregion
    }
}
