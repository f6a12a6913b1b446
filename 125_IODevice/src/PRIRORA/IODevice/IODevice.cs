/*
 * Defines a disposable base component, a set of abstract placeholder bases whose members throw
 * NotSupportedException or return nothing, and a reflection cache that links each member of an
 * enum to the parameter factory and attributes declared on its field. FieldBehavioursCache.SetUp
 * reads the enum's fields and looks each one up in the cache, building its entry from the field's
 * attributes on a miss. It then pairs each entry with its enum value and passes the resulting
 * dictionary to ParameterFactoryRepository before returning it.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRIRORA.IODevice
{

    #region DeviceIO
    public abstract class DeviceComponent : IDisposable
    {
        protected DeviceComponent()
        {
        }

        /// <summary>
        /// Calls the virtual overload with true, so subclasses put their cleanup in Dispose(bool)
        /// rather than here.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
    #endregion
}


namespace PRIRORA.IODevice
{
    #region Device I/O implementations
    abstract class EmptyDeviceIOBuilder : PRIRORA.IODevice.DeviceIOBuilder
    {
        protected EmptyDeviceIOBuilder()
        {
        }
        /// <summary>
        /// Sealed, so every derived builder yields no device I/O; a new zero-length array is
        /// returned on each call.
        /// </summary>
        public sealed override PRIRORA.IODevice.DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
        {
            return new DeviceIO[0];
        }
    }

    abstract class UnsupportedLocalHostEnvironment : ISpecifiesLocalHostEnvironment
    {
        protected UnsupportedLocalHostEnvironment()
        {
            
        }

        /// <summary>
        /// Explicit interface members, so they are reachable only through an
        /// ISpecifiesLocalHostEnvironment reference, and each get throws.
        /// </summary>
        PRIRORA.SolraLor.HostID PRIRORA.IODevice.ISpecifiesLocalHostEnvironment.LocalHostId
        {
            get { throw new NotSupportedException(); }
        }

        PRIRORA.IODevice.SampleRateStatus PRIRORA.IODevice.ISpecifiesLocalHostEnvironment.SampleRateStatus
        {
            get { throw new NotSupportedException(); }
        }
    }

    abstract class UnsupportedDeviceIOHolder : IHasDeviceIO
    {
        protected UnsupportedDeviceIOHolder()
        {
        }

        public IEnumerable<DeviceIOCollection> DeviceIOCollections
        {
            get { throw new NotSupportedException(); }
        }
    }

    #endregion

    #region Behaviours
    abstract class UnsupportedParameterFactory : ParameterFactory
    {
        protected UnsupportedParameterFactory(){}

        protected override DeviceParameter Build(ParameterContext context, params object[] behaviours)
        {
            throw new NotSupportedException();
        }
    }

    abstract class UnsupportedParameterFactoryLookup : ParameterFactoryLookup
    {
        protected UnsupportedParameterFactoryLookup()
        {
        }

        internal override Type ClearServer
        {
            get { throw new NotSupportedException(); }
        }

        internal override Type AttachConnection(string name)
        {
            throw new NotSupportedException();
        }
    }

    abstract class UnsupportedParameterFactoryLookup<TEnum> : ParameterFactoryLookup<TEnum> where TEnum : struct
    {
        protected UnsupportedParameterFactoryLookup(){}

        protected internal override Dictionary<TEnum, Type> ParameterFactories
        {
            get { throw new NotSupportedException(); }
        }
    }

    internal sealed class FieldBehaviours
    {     
        /// <summary>
        /// Shared instance whose Factory and Behaviours are both null.
        /// </summary>
        public static readonly FieldBehaviours Empty = new FieldBehaviours();

        /// <summary>
        /// Stays null when the field carries no FactoryAttribute.
        /// </summary>
        private ParameterFactory factory;
        /// <summary>
        /// The field's non-factory attributes, in the order reflection returns them.
        /// </summary>
        private object[] behaviours;
        
        public FieldBehaviours(){}

        public ParameterFactory Factory
        {
            get
            {
                return this.factory;
            }

            set
            {
                this.factory = value;
            }
        }

        public object[] Behaviours
        {
            get
            {
                return this.behaviours;
            }

            set
            {
                this.behaviours = value;
            }
        }
    }

    internal sealed class FieldBehavioursCache
    {
        private readonly Dictionary<FieldInfo, FieldBehaviours> cache = new Dictionary<FieldInfo, FieldBehaviours>();

        public FieldBehavioursCache()
        {
        }

        public Dictionary<TEnum, FieldBehaviours> SetUp<TEnum>() where TEnum : struct
        {
            Type enumType = typeof(TEnum);
            // Enum.GetNames and Enum.GetValues list members in the same order, so Zip pairs each
            // field's behaviours with that field's value by position. If two names share a value,
            // ToDictionary throws ArgumentException.
            Dictionary<TEnum, FieldBehaviours> behaviours =  
                Enum.GetNames(enumType)
                    .Select(new Func<string, FieldInfo>(enumType.GetField))
                    .Select<FieldInfo, FieldBehaviours>(this.GetOrCreate)
                    .Zip(Enum.GetValues(enumType).Cast<TEnum>(), (behaviour, value) => new {behaviour = behaviour, value = value})
                    .ToDictionary(pair => pair.value, pair => pair.behaviour);

            ParameterFactoryRepository.Instance.AddSelection(behaviours);
            return behaviours;
        }

        /// <summary>
        ///     Retrieves the behaviours of a field from the cache, or builds and caches them if they do not exist yet.
        /// </summary>
        private FieldBehaviours GetOrCreate(FieldInfo field)
        {
            // Checking and inserting under one lock means concurrent SetUp calls build each
            // field's entry only once per cache.
            lock (this.cache)
            {
                if (this.cache.ContainsKey(field))
                {
                    return this.cache[field];
                }

                var behaviours = this.Create(field);
            
                this.cache[field] = behaviours;
            
                return behaviours;
            }
        }

        /// <summary>
        ///     Builds the behaviours of a field from its factory attribute and its other attributes.
        /// </summary>
        private FieldBehaviours Create(FieldInfo field)
        {
            ParameterFactory factory = null;
            // Inherited attributes are ignored; only attributes declared directly on the enum
            // field count.
            var factoryAttributes = field.GetCustomAttributes(typeof(FactoryAttribute), false);
            if (factoryAttributes.Length > 0)
            {
                // When several FactoryAttributes are present, only the first one reflection
                // returns is used.
                var factoryAttribute = (FactoryAttribute) factoryAttributes[0];
                factory = ParameterFactoryRepository.Instance.PublishGroup(factoryAttribute.FactoryType);
            }

            // Except compares attributes with Attribute.Equals, which matches by type and field
            // values. This removes the factory attribute even though this second
            // GetCustomAttributes call returns new instances. As a set operation it also collapses
            // equal attributes on the same field into one.
            var behaviours = field.GetCustomAttributes(false).Except(factoryAttributes).ToArray();
            return new FieldBehaviours {Factory = factory, Behaviours = behaviours};
        }
    }
    #endregion
}
