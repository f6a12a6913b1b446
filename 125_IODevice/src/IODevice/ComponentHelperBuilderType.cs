/*
 * Turns an enum type into a dictionary from each enum value to an entry that holds an optional
 * parameter factory and the member's other attributes. Entries are built once per enum field and
 * cached under a lock, so repeated calls share the same entry objects. After the attribute-based
 * entries are built, ResourceManagerBuilderType may replace their factories using a lookup
 * registered for the enum. Because those entries are cached, a replaced factory stays set for
 * later calls. One shared instance is exported.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice.Behaviours;
    using PRIRORA.IODevice.Control;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ComponentHelperBuilderType
    {
        /// <summary>
        /// Keyed by the enum member's field, so each member's attributes are read only once; every
        /// access locks on this dictionary.
        /// </summary>
        private readonly Dictionary<FieldInfo, WindowFactoryBuilderType> _cache = new Dictionary<FieldInfo, WindowFactoryBuilderType>();
        private readonly ResourceManagerBuilderType _control;

        [ImportingConstructor]
        public ComponentHelperBuilderType([Import] ResourceManagerBuilderType control)
        {
            this._control = control;
        }

        public Dictionary<T, WindowFactoryBuilderType> SearchDevice<T>() where T : struct
        {
            Type type = typeof(T);
            // Names and values are paired by position, and Enum.GetNames and Enum.GetValues list
            // members in the same order. Two members with the same value give duplicate keys,
            // which makes ToDictionary throw ArgumentException. A T that is not an enum makes
            // Enum.GetNames throw.
            Dictionary<T, WindowFactoryBuilderType> dictionary = Enumerable.ToDictionary(
                Enumerable.Zip(
                    Enumerable.Select(Enumerable.Select(Enum.GetNames(type), new Func<string, FieldInfo>(type.GetField)), new Func<FieldInfo, WindowFactoryBuilderType>(this.GetCachedEntry)),
                    Enumerable.Cast<T>(Enum.GetValues(type)),
                    new Func<WindowFactoryBuilderType, T, OptionsContextBuilderType<WindowFactoryBuilderType, T>>(CreatePair<T>)),
                new Func<OptionsContextBuilderType<WindowFactoryBuilderType, T>, T>(SelectKey<T>),
                new Func<OptionsContextBuilderType<WindowFactoryBuilderType, T>, WindowFactoryBuilderType>(SelectEntry<T>));
            // Runs after every entry has its attribute factory, so a factory found through a
            // lookup registered for T replaces it.
            this._control.ReduceBuilder<T>(dictionary);
            return dictionary;
        }

        private WindowFactoryBuilderType GetCachedEntry(FieldInfo field)
        {
            // Checking and inserting under one lock means concurrent callers for the same field
            // receive the same entry.
            lock (this._cache)
            {
                if (this._cache.ContainsKey(field))
                {
                    return this._cache[field];
                }
                WindowFactoryBuilderType type = this.CreateEntry(field);
                this._cache[field] = type;
                return type;
            }
        }

        private WindowFactoryBuilderType CreateEntry(FieldInfo field)
        {
            ParameterFactory factory = null;
            // Only the first FactoryAttribute counts. If its FactoryType has no registered
            // factory, RebuildOutline returns null and the entry has no factory.
            object[] customAttributes = field.GetCustomAttributes(typeof(FactoryAttribute), false);
            if (customAttributes.Length > 0)
            {
                FactoryAttribute attribute = (FactoryAttribute)customAttributes[0];
                factory = this._control.RebuildOutline(attribute.FactoryType);
            }
            // Every other attribute on the field becomes a behaviour. Except also removes
            // attributes that compare equal, so two identical attributes appear once.
            object[] behaviours = Enumerable.ToArray<object>(Enumerable.Except(field.GetCustomAttributes(false), customAttributes));
            return new WindowFactoryBuilderType { Factory = factory, Behaviours = behaviours };
        }

        /// <summary>
        /// Pairs an entry with its enum value so ToDictionary can take the value as key and the
        /// entry as value.
        /// </summary>
        private static OptionsContextBuilderType<WindowFactoryBuilderType, T> CreatePair<T>(WindowFactoryBuilderType entry, T value) where T : struct
        {
            return new OptionsContextBuilderType<WindowFactoryBuilderType, T>(entry, value);
        }

        private static T SelectKey<T>(OptionsContextBuilderType<WindowFactoryBuilderType, T> pair) where T : struct
        {
            return pair.value;
        }

        private static WindowFactoryBuilderType SelectEntry<T>(OptionsContextBuilderType<WindowFactoryBuilderType, T> pair) where T : struct
        {
            return pair.behaviour;
        }
    }
}
