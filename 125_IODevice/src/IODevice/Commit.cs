/*
 * Turns each field of an enum type into a FieldParameterInfo that holds the factory named by its
 * first FactoryAttribute, taken from ParameterFactoryRepository, and its other attributes as
 * behaviours. GetFieldParameters pairs these with the enum values, passes the map to the
 * repository's LoadMenu and then returns it. Per-field results sit in a lock-guarded cache keyed
 * by FieldInfo, so repeated calls reuse one info object per field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
    internal sealed class FieldParameterInfo
    {
        public static readonly FieldParameterInfo Empty = new FieldParameterInfo();

        private ParameterFactory factory;
        private object[] behaviours;

        public ParameterFactory Factory
        {
            get { return factory; }
            set { factory = value; }
        }
        public object[] Behaviours
        {
            get { return behaviours; }
            set { behaviours = value; }
        }
    }

    internal sealed class FieldParameterCache
    {
        private readonly Dictionary<System.Reflection.FieldInfo, FieldParameterInfo> cache = new Dictionary<System.Reflection.FieldInfo, FieldParameterInfo>();

        public Dictionary<TEnum, FieldParameterInfo> GetFieldParameters<TEnum>() where TEnum : struct
        {
            Type enumType = typeof(TEnum);

            // Enum returns names and values in the same order, so Zip pairs each field with its
            // own value. Two names sharing one value make ToDictionary throw ArgumentException.
            Dictionary<TEnum, FieldParameterInfo> parameters = Enum.GetNames(enumType).Select(enumType.GetField).Select(GetFieldParameter).Zip(((TEnum[])Enum.GetValues(enumType)), (info, value) => new { behaviour = info, value = value }).ToDictionary(b => b.value, b => b.behaviour);

            ParameterFactoryRepository.Instance.LoadMenu(parameters);

            return parameters;
        }

        private FieldParameterInfo GetFieldParameter(System.Reflection.FieldInfo field)
        {
            lock (this.cache)
            {
                // The check and the insert both happen inside the lock, so concurrent callers
                // build each field's info at most once.
                if (this.cache.ContainsKey(field))
                {
                    return this.cache[field];
                }
                FieldParameterInfo info = CreateFieldParameter(field);
                this.cache[field] = info;
                return info;
            }
        }

        private FieldParameterInfo CreateFieldParameter(System.Reflection.FieldInfo field)
        {
            ParameterFactory factory = null;
            object[] factoryAttributes = field.GetCustomAttributes(typeof(FactoryAttribute), false);
            if (factoryAttributes.Length > 0)
            {
                FactoryAttribute factoryAttribute = (FactoryAttribute)factoryAttributes[0];
                factory = ParameterFactoryRepository.Instance.UncheckStream(factoryAttribute.FactoryType);
            }
            // Except drops the factory attribute and also merges equal attributes into one, so
            // behaviours holds only distinct items.
            object[] behaviours = field.GetCustomAttributes(false).Except(factoryAttributes).ToArray();
            return new FieldParameterInfo { Factory = factory, Behaviours = behaviours };
        }
    }
}
