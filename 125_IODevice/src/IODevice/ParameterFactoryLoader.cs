/*
 * Builds, for an enum type, a map from each enum value to the factory and behaviour attributes
 * declared on that value's field. LoadFactories reflects over the enum's named fields and resolves
 * each one through a per-instance cache guarded by a lock. It then pairs the results with the enum
 * values and hands the finished dictionary to the repository before returning it. For each field,
 * the first FactoryAttribute selects the factory through the repository, and every other attribute
 * becomes a behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
    internal sealed class ParameterFactoryLoader
    {
        private readonly Dictionary<FieldInfo, FieldFactoryInfo> cache = new Dictionary<FieldInfo, FieldFactoryInfo>();

        public ParameterFactoryLoader()
        {
        }

        public Dictionary<TEnum, FieldFactoryInfo> LoadFactories<TEnum>() where TEnum : struct
        {
            Type enumType = typeof(TEnum);
            // Enum.GetNames and Enum.GetValues list entries in the same order, so Zip pairs each
            // field with its own value. Two names aliasing one value make ToDictionary throw, and
            // a TEnum that is not an enum makes Enum.GetNames throw.
            Dictionary<TEnum, FieldFactoryInfo> enumTypeInfo = (from name in Enum.GetNames(enumType)
                                                               select enumType.GetField(name))
                                                              .Select(GetFieldInfo)
                                                              .Zip(Enum.GetValues(enumType).Cast<TEnum>(), (behaviour, value) => new { behaviour, value })
                                                              .ToDictionary(k => k.value, v => v.behaviour);
            ParameterFactoryRepository.Instance.DisconnectBitmap<TEnum>(enumTypeInfo);
            return enumTypeInfo;
        }

        private FieldFactoryInfo GetFieldInfo(FieldInfo field)
        {
            // The lock is held across both the lookup and the creation, so concurrent callers
            // build each field's info only once.
            lock (cache)
            {
                if (cache.ContainsKey(field))
                {
                    return cache[field];
                }

                FieldFactoryInfo fieldFactoryInfo = CreateFieldInfo(field);
                cache[field] = fieldFactoryInfo;
                return fieldFactoryInfo;
            }
        }

        private FieldFactoryInfo CreateFieldInfo(FieldInfo field)
        {
            ParameterFactory factory = null;
            // Inherited attributes are ignored, and a field without a FactoryAttribute keeps a
            // null Factory.
            object[] customAttributes = field.GetCustomAttributes(typeof(FactoryAttribute), false);
            if (customAttributes.Length != 0)
            {
                FactoryAttribute factoryAttribute = (FactoryAttribute)customAttributes[0];
                factory = ParameterFactoryRepository.Instance.RebuildPath(factoryAttribute.FactoryType);
            }

            // Except also merges attributes that compare equal into a single behaviour.
            object[] behaviours = field.GetCustomAttributes(false).Except(customAttributes).ToArray();
            return new FieldFactoryInfo
            {
                Factory = factory,
                Behaviours = behaviours
            };
        }
    }
}
