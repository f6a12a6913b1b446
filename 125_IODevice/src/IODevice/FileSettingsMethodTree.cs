/*
 * Builds a map for an enum type from each value to a record of its field's
 * FactoryAttribute-derived factory and its other attributes, caching the records per FieldInfo.
 * PublishLine reflects over the enum's named fields and gets or creates each record through
 * GetEntry. It then passes the finished dictionary to
 * ParameterFactoryRepository.Instance.SelectDockingPane before returning it. GetEntry locks the
 * cache, so concurrent calls on one instance create at most one record per field.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Behaviours;

namespace PRIRORA.IODevice
{
    internal sealed class FileSettingsMethodTree
    {
        private readonly Dictionary<FieldInfo, DriveEventArgsMethodTree> cache = new Dictionary<FieldInfo, DriveEventArgsMethodTree>();

        public Dictionary<TEnum, DriveEventArgsMethodTree> PublishLine<TEnum>() where TEnum : struct
        {
            Type type = typeof(TEnum);
            // Names and values are paired by position, which works because GetNames and GetValues
            // list members in the same order. Two names sharing a value, such as A = 1 and B = 1,
            // give a duplicate key, and ToDictionary throws ArgumentException.
            Dictionary<TEnum, DriveEventArgsMethodTree> dictionary = Enum.GetNames(type).Select(type.GetField).Select(GetEntry).Zip(Enum.GetValues(type).Cast<TEnum>(), (DriveEventArgsMethodTree behaviour, TEnum value) => new { behaviour, value }).ToDictionary(pair => pair.value, pair => pair.behaviour);
            ParameterFactoryRepository.Instance.SelectDockingPane(dictionary);
            return dictionary;
        }

        private DriveEventArgsMethodTree GetEntry(FieldInfo field)
        {
            lock (cache)
            {
                if (cache.ContainsKey(field))
                {
                    return cache[field];
                }
                DriveEventArgsMethodTree entry = CreateEntry(field);
                cache[field] = entry;
                return entry;
            }
        }

        private DriveEventArgsMethodTree CreateEntry(FieldInfo field)
        {
            ParameterFactory factory = null;
            // Only the first FactoryAttribute is used; a field without one keeps a null Factory.
            object[] factoryAttributes = field.GetCustomAttributes(typeof(FactoryAttribute), false);
            object[] behaviours;
            if (factoryAttributes.Length != 0)
            {
                FactoryAttribute factoryAttribute = (FactoryAttribute)factoryAttributes[0];
                factory = ParameterFactoryRepository.Instance.CheckDatabase(factoryAttribute.FactoryType);
            }
            // Every attribute except the FactoryAttribute ones becomes the Behaviours array.
            behaviours = field.GetCustomAttributes(false).Except(factoryAttributes).ToArray();
            return new DriveEventArgsMethodTree
            {
                Factory = factory,
                Behaviours = behaviours
            };
        }
    }
}
