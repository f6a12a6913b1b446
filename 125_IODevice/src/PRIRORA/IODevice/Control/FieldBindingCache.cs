/*
 * Turns an enum type into a map from each value to a FieldBinding built from the attributes on the
 * field that declares that value. Bindings are cached per FieldInfo under a lock, so repeated
 * calls for the same enum reuse the same FieldBinding objects. Each finished map is passed to
 * ParameterFactoryRepository.Instance.ConnectEmulator before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using PRIRORA.IODevice.Behaviours;

using Util = PRIRORA.Utils;

namespace PRIRORA.IODevice.Control
{
    // class FieldBindingCache

    internal sealed class FieldBindingCache
    {
        private readonly Dictionary<FieldInfo, FieldBinding> cache = new Dictionary<FieldInfo, FieldBinding>();

        public Dictionary<TEnum, FieldBinding> GetBindings<TEnum>() where TEnum : struct
        {
            var type = typeof(TEnum);
            // Enum.GetNames and Enum.GetValues both sort by underlying value, which lets Zip pair
            // each binding with its value; an enum with two names for one value produces a
            // duplicate key, and ToDictionary throws.
            var result = Enum.GetNames(type)
                .Select(new Func<string, FieldInfo>(type.GetField))
                .Select(new Func<FieldInfo, FieldBinding>(this.GetBinding))
                .Zip(Enum.GetValues(type).Cast<TEnum>(), (behaviour, value) => new { behaviour, value })
                .ToDictionary(e => e.value, e => e.behaviour);

            ParameterFactoryRepository.Instance.ConnectEmulator(result);
            return result;
        }

        private FieldBinding GetBinding(FieldInfo field)
        {
            lock (this.cache)
            {
                if (this.cache.ContainsKey(field))
                    return (this.cache[field]);

                var binding = CreateBinding (field);
                this.cache[field] = binding;

                return (binding);
            }
        }

        private FieldBinding CreateBinding(FieldInfo field)
        {
            ParameterFactory factory = null;
            // Only the first FactoryAttribute is used; if the field has none, Factory stays null.
            object[] factoryAttributes = field.GetCustomAttributes(typeof(FactoryAttribute), false);
            if (factoryAttributes.Length > 0)
            {
                var attribute = (FactoryAttribute)factoryAttributes[0];
                factory = ParameterFactoryRepository.Instance.FreeCondition(attribute.FactoryType);
            }

            // Except also collapses attributes that compare equal into a single entry.
            object[] behaviours = System.Linq.Enumerable.ToArray(field.GetCustomAttributes(false).Except(factoryAttributes));
            return (new FieldBinding
            {
                Factory = factory,
                Behaviours = behaviours
            });
        }
    }
}
