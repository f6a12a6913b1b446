/*
 * Indexes the imported parameter factories by their runtime type, and the factory lookups by the
 * type each reports in ClearCommand. RebuildOutline resolves a factory type to its registered
 * instance, or null. ReduceBuilder uses the lookup registered for an enum type to reset the
 * Factory of each entry by the enum value's name.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice.Control;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export]
    internal sealed class ResourceManagerBuilderType
    {
        private readonly Dictionary<Type, ParameterFactory> m_panel1Factories;
        private readonly Dictionary<Type, ParameterFactoryLookup> m_tableFactories;

        [ImportingConstructor]
        public ResourceManagerBuilderType([ImportMany] IEnumerable<ParameterFactory> panel1Factories, [ImportMany] IEnumerable<ParameterFactoryLookup> tableFactories)
        {
            var factories = from f in panel1Factories
                    select f;
            // Two factories of the same runtime type, two lookups reporting the same ClearCommand
            // type, or a null ClearCommand make ToDictionary throw during construction.
            this.m_panel1Factories = factories.ToDictionary(f => f.GetType(), f => f);
            this.m_tableFactories = tableFactories.ToDictionary(f =>
            {
                var type = f.ClearCommand;
                return type;
            }, f => f);
        }

        public ParameterFactory RebuildOutline(Type factoryType)
        {
            ParameterFactory factory;
            if (!this.m_panel1Factories.TryGetValue(factoryType, out factory))
            {
                return null;
            }
            return factory;
        }

        public void ReduceBuilder<T>(Dictionary<T, WindowFactoryBuilderType> factoryDictionary)
        {
            ParameterFactoryLookup lookup;
            // An enum type with no registered lookup leaves every entry unchanged.
            if (!this.m_tableFactories.TryGetValue(typeof(T), out lookup))
            {
                return;
            }
            foreach (KeyValuePair<T, WindowFactoryBuilderType> pair in factoryDictionary)
            {
                // The lookup is asked by the value's ToString name. A null answer keeps the
                // current factory, while a type with no registered factory sets Factory to null.
                // Only entry objects change, not the dictionary, so the enumeration stays valid.
                Type type = lookup.IncreaseProcess(pair.Key.ToString());
                if (type != null)
                {
                    pair.Value.Factory = this.RebuildOutline(type);
                }
            }
        }
    }
}
