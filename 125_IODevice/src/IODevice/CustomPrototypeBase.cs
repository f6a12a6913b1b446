/*
 * Supplies abstract bases for device and parameter contracts whose members return an empty result
 * or throw NotSupportedException, plus a cache of per-enum-member parameter factories and
 * behaviour attributes. NodeTokenDatabaseEditor.ExtractControl walks each named member of an enum
 * and gets an entry for that member's field from a FieldInfo-keyed cache. It then keys the entries
 * by enum value and passes the dictionary to ParameterFactoryRepository.Instance.BatchBuildMemory
 * before returning it. Each entry is built once per field, from the field's FactoryAttribute and
 * its remaining custom attributes.
 */
using System;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice
{
    abstract class OptionsTypeDatabaseEditor : DeviceIOBuilder
    {
        protected OptionsTypeDatabaseEditor() { }
        /// <summary>
        /// Sealed so derived types cannot supply device IO; each call returns a new zero-length
        /// array rather than null.
        /// </summary>
        public sealed override DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
        {
            return new DeviceIO[0];
        }
    }
}

namespace PRIRORA.IODevice
{
    abstract class EditorOptionsDatabaseEditor : ISpecifiesLocalHostEnvironment
    {
        protected EditorOptionsDatabaseEditor() { }
        /// <summary>
        /// Explicit interface implementation: both members are reachable only through
        /// ISpecifiesLocalHostEnvironment, and reading either throws NotSupportedException.
        /// </summary>
        PRIRORA.SolraLor.HostID ISpecifiesLocalHostEnvironment.LocalHostId
        {
            get { throw new NotSupportedException(); }
        }
        SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus
        {
            get { throw new NotSupportedException(); }
        }
    }
}

namespace PRIRORA.IODevice
{
    abstract class RegistryQueueDatabaseEditor : IHasDeviceIO
    {
        protected RegistryQueueDatabaseEditor() { }
        public IEnumerable<DeviceIOCollection> DeviceIOCollections
        {
            get { throw new NotSupportedException(); }
        }
    }
}

namespace PRIRORA.IODevice
{
    abstract class DeploymentTokenDatabaseEditor : ParameterFactory
    {
        protected DeploymentTokenDatabaseEditor() { }
        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            throw new NotSupportedException();
        }
    }
}

namespace PRIRORA.IODevice
{
    abstract class ProjectSerializerDatabaseEditor : ParameterFactoryLookup
    {
        protected ProjectSerializerDatabaseEditor() { }
        internal override Type ExtractControl
        {
            get { throw new NotSupportedException(); }
        }
        internal override Type EnableQueue(String outputID)
        {
            throw new NotSupportedException();
        }
    }
}

namespace PRIRORA.IODevice
{
    abstract class PartitionManagerDatabaseEditor<TEnum> : ParameterFactoryLookup<TEnum> where TEnum : struct
    {
        protected PartitionManagerDatabaseEditor() { }
        protected internal override Dictionary<TEnum, Type> ParameterFactories
        {
            get { throw new NotSupportedException(); }
        }
    }
}

namespace PRIRORA.IODevice
{
    sealed class PackageTokenDatabaseEditor
    {
        public static readonly PackageTokenDatabaseEditor namesInstance = new PackageTokenDatabaseEditor();
        /// <summary>
        /// InsertXmlFile leaves this null when the field has no FactoryAttribute.
        /// </summary>
        ParameterFactory factory;
        Object[] behaviours;
        #region Properties
        public ParameterFactory Factory
        {
            get { return factory; }
            set { factory = value; }
        }
        public Object[] Behaviours
        {
            get { return behaviours; }
            set { behaviours = value; }
        }
        #endregion
    }
}

namespace PRIRORA.IODevice
{
    sealed class NodeTokenDatabaseEditor
    {
        /// <summary>
        /// Keyed by the enum member's field, so each field's attributes are read once per instance;
        /// every access goes through a lock on this dictionary.
        /// </summary>
        readonly Dictionary<FieldInfo, PackageTokenDatabaseEditor> cache = new Dictionary<FieldInfo, PackageTokenDatabaseEditor>();
        public Dictionary<TEnum, PackageTokenDatabaseEditor> ExtractControl<TEnum>() where TEnum : struct
        {
            Type enumType = typeof(TEnum);
            // GetNames and GetValues list members in the same order, so Zip pairs each field's
            // entry with that member's value. For enum { A = 0, B = 1 } the result maps 0 to A's
            // entry and 1 to B's entry. Two members sharing one value make ToDictionary throw
            // ArgumentException.
            Dictionary<TEnum, PackageTokenDatabaseEditor> entries = Enum.GetNames(enumType).Select(enumType.GetField).Select(EnableQueue).Zip(Enum.GetValues(enumType).Cast<TEnum>(), (behaviour, value) => new { behaviour, value }).ToDictionary(pair => pair.value, pair => pair.behaviour);
            // The same dictionary instance is handed to the repository and then returned to the
            // caller.
            ParameterFactoryRepository.Instance.BatchBuildMemory(entries);
            return entries;
        }
        PackageTokenDatabaseEditor EnableQueue(FieldInfo field)
        {
            // The lookup and the insert sit under one lock, so two threads cannot both build and
            // store an entry for the same field.
            lock (cache)
            {
                if (cache.ContainsKey(field))
                    return cache[field];
                PackageTokenDatabaseEditor entry = InsertXmlFile(field);
                cache[field] = entry;
                return entry;
            }
        }
        PackageTokenDatabaseEditor InsertXmlFile(FieldInfo field)
        {
            ParameterFactory factory = null;
            // With inherit false, only attributes declared directly on the field count; if several
            // FactoryAttributes are present, only the first picks the factory.
            Object[] factoryAttributes = field.GetCustomAttributes(typeof(FactoryAttribute), false);
            if (factoryAttributes.Length != 0)
            {
                FactoryAttribute factoryAttribute = (FactoryAttribute) factoryAttributes[0];
                factory = ParameterFactoryRepository.Instance.InsertXmlFile(factoryAttribute.FactoryType);
            }
            // Every attribute other than the factory ones becomes a behaviour; Except also
            // collapses attributes that compare equal into one.
            Object[] behaviours = field.GetCustomAttributes(false).Except(factoryAttributes).ToArray();
            return new PackageTokenDatabaseEditor
            {
                Factory = factory,
                Behaviours = behaviours
            };
        }
    }
}
