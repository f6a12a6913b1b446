/*
 * Abstract bases here satisfy parameter-factory and device contracts with members that throw
 * NotSupportedException. PaneDirectoryManager maps each member of an enum TEnum to a
 * ConnectionListDirectoryManager. Each entry holds the factory named by the member field's
 * FactoryAttribute plus that field's other attributes as behaviours. Entries are built once per
 * FieldInfo and cached under a lock. The finished map goes to
 * ParameterFactoryRepository.Instance.DisconnectEditor before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
    internal abstract class BuilderTreeDirectoryManager : IHasDeviceIO
    {
        protected BuilderTreeDirectoryManager() { }
        public IEnumerable<DeviceIOCollection> DeviceIOCollections { get { throw new NotSupportedException(); } }
    }

    internal abstract class EmulatorEventArgsDirectoryManager : ParameterFactory
    {
        protected EmulatorEventArgsDirectoryManager() { }
        protected override PRIRORA.IODevice.Parameter.DeviceParameter Build(ParameterContext context, Object[] behaviours) { throw new NotSupportedException(); }
    }

    internal abstract class ReferenceDirectoryManager : ParameterFactoryLookup
    {
        protected ReferenceDirectoryManager() { }
        internal override System.Type ReplaceDomain { get { throw new NotSupportedException(); } }
        internal override System.Type ConnectToolbox(String name) { throw new NotSupportedException(); }
    }

    internal abstract class OptionsCollectionDirectoryManager<TEnum> : ParameterFactoryLookup<TEnum> where TEnum : struct
    {
        protected OptionsCollectionDirectoryManager() { }
        protected internal override Dictionary<TEnum, System.Type> ParameterFactories { get { throw new NotSupportedException(); } }
    }

    internal sealed class ConnectionListDirectoryManager
    {
        /// <summary>
        /// Shared static instance; its Factory and Behaviours stay null until assigned.
        /// </summary>
        public static readonly ConnectionListDirectoryManager captionID = new ConnectionListDirectoryManager();
        private ParameterFactory factory;
        private Object[] behaviours;
        public ConnectionListDirectoryManager() { }
        public ParameterFactory Factory { get => factory; set => factory = value; }
        public Object[] Behaviours { get => behaviours; set => behaviours = value; }
    }

    internal sealed class PaneDirectoryManager
    {
        /// <summary>
        /// Entries are keyed by FieldInfo and never removed, so each enum field's attributes are
        /// read only once per instance.
        /// </summary>
        private readonly Dictionary<System.Reflection.FieldInfo, ConnectionListDirectoryManager> entries = new Dictionary<System.Reflection.FieldInfo, ConnectionListDirectoryManager>();
        public PaneDirectoryManager() { }
        public Dictionary<TEnum, ConnectionListDirectoryManager> ReplaceDomain<TEnum>() where TEnum : struct
        {
            System.Type type = typeof(TEnum);
            // GetEnumNames and Enum.GetValues both sort by underlying value, so the Zip pairs each
            // value with its own field. If two names share a value, for example A = 1 and B = 1,
            // ToDictionary throws on the repeated key. A TEnum that is not an enum makes
            // GetEnumNames throw.
            Dictionary<TEnum, ConnectionListDirectoryManager> parameterFactories = type.GetEnumNames().Select(type.GetField).Select(GetOrCreateEntry).Zip(Enum.GetValues(type).Cast<TEnum>(), (behaviour, value) => new { behaviour, value }).ToDictionary(pair => pair.value, pair => pair.behaviour);
            ParameterFactoryRepository.Instance.DisconnectEditor(parameterFactories);
            return parameterFactories;
        }
        private ConnectionListDirectoryManager GetOrCreateEntry(System.Reflection.FieldInfo field)
        {
            // Locking makes the check and insert one step, so concurrent callers get the same
            // entry for a field.
            lock (this.entries)
            {
                if (this.entries.ContainsKey(field)) { return this.entries[field]; }
                ConnectionListDirectoryManager entry = CreateEntry(field);
                this.entries[field] = entry;
                return entry;
            }
        }
        private ConnectionListDirectoryManager CreateEntry(System.Reflection.FieldInfo field)
        {
            ParameterFactory factory = null;
            // Only attributes declared directly on the field count, and only the first
            // FactoryAttribute is used.
            Object[] factoryAttributes = field.GetCustomAttributes(typeof(PRIRORA.IODevice.Behaviours.FactoryAttribute), false);
            if (factoryAttributes.Length != 0)
            {
                PRIRORA.IODevice.Behaviours.FactoryAttribute factoryAttribute = (PRIRORA.IODevice.Behaviours.FactoryAttribute)factoryAttributes[0];
                // With no FactoryAttribute the entry's Factory stays null.
                factory = ParameterFactoryRepository.Instance.SortStore(factoryAttribute.FactoryType);
            }
            // GetCustomAttributes returns new instances, but Except uses Attribute value equality,
            // so the factory attribute is still removed. Except also yields distinct items, so
            // identical repeated attributes appear once.
            Object[] behaviours = field.GetCustomAttributes(false).Except(factoryAttributes).ToArray();
            return new ConnectionListDirectoryManager() { Factory = factory, Behaviours = behaviours };
        }
    }
}
