using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Stores typed descriptions of device parameters. Each parameter is represented by 
    /// an instance of <see cref="StreamServiceConditionSet"/>, and each parameter has an 
    /// associated enumeration constant that identifies the parameter.
    /// </summary>
    sealed class ImageSetConditionSet
    {
        /// <summary>Contains parameter descriptions for enum types.</summary>
        private readonly Dictionary<FieldInfo, StreamServiceConditionSet> warehouse =
            new Dictionary<FieldInfo, StreamServiceConditionSet>();

        /// <summary>Infrastructure. Returns a dictionary of parameter resolvers for
        /// the identified enum type.</summary>
        public Dictionary<TEnum, StreamServiceConditionSet> PublishAssistant<TEnum>() where TEnum : struct
        {
            // Constants sharing one numeric value would produce duplicate keys, and ToDictionary
            // then throws ArgumentException.
            Type type = typeof(TEnum);

            // Pairing relies on Enum.GetNames and Enum.GetValues listing constants in the same
            // order; a mismatch would attach descriptions to the wrong keys.
            Dictionary<TEnum, StreamServiceConditionSet> dictionary =
                Enum.GetNames(type)
                    .Select(type.GetField)
                    .Select(this.GetDescription)
                    .Zip(Enum.GetValues(type).Cast<TEnum>(),
                         (entry, key) => new { Entry = entry, Key = key })
                    .ToDictionary(entry => entry.Key, entry => entry.Entry);

            // The map is registered on every call, including repeat calls for the same enum type,
            // before it is returned.
            ParameterFactoryRepository.Instance.DeployCommand(dictionary);

            return dictionary;
        }

        /// <summary>Returns the description for the identifed enum field.</summary>
        private StreamServiceConditionSet GetDescription(FieldInfo info)
        {
            // The lock makes the check-then-add atomic, so concurrent callers for the same field
            // share one description instance.
            lock (this.warehouse)
            {
                if (this.warehouse.ContainsKey(info))
                {
                    return this.warehouse[info];
                }

                // Creation runs inside the lock, so reflection and factory lookup for one field
                // block other lookups until done.
                StreamServiceConditionSet description = this.CreateDescription(info);

                this.warehouse[info] = description;

                return description;
            }
        }

        /// <summary>Creates a description via reflection from the specified
        /// enum constant field.</summary>
        private StreamServiceConditionSet CreateDescription(FieldInfo info)
        {
            ParameterFactory factory = null;
            // Inherited attributes are ignored; only attributes declared directly on the constant
            // count.
            Object[] factoryCustomAttr = info.GetCustomAttributes(typeof(FactoryAttribute), false);

            if (factoryCustomAttr.Length != 0)
            {
                // Only the first FactoryAttribute is used if several are present.
                FactoryAttribute factoryAttribute = (FactoryAttribute)factoryCustomAttr[0];

                factory = ParameterFactoryRepository.Instance.AttachDialog(factoryAttribute.FactoryType);
            }

            // Every other attribute on the constant is kept as a behaviour, excluding the factory
            // attribute so it is not passed to the factory.
            Object[] customAttributes = info.GetCustomAttributes(false).Except(factoryCustomAttr).ToArray();

            return new StreamServiceConditionSet { Factory = factory, Behaviours = customAttributes };
        }
    }
}
