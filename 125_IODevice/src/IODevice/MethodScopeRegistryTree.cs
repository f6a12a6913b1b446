/*
 * Registry composed through MEF that maps factory types to factory instances and enumeration types
 * to mappings from names to factory types. QuoteOptions takes the mapping for TEnum and sets the
 * factory of each resource whose enumeration name the mapping resolves, looking that factory up
 * through LoadControl.
 */
namespace PRIRORA.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export]
    internal sealed class MethodScopeRegistryTree
    {
        private readonly Dictionary<Type, ComponentTokenRegistryTree> factories;
        private readonly Dictionary<Type, ConfigTypeRegistryTree> mappings;

        [ImportingConstructor]
        public MethodScopeRegistryTree([ImportMany] IEnumerable<ComponentTokenRegistryTree> factories, [ImportMany] IEnumerable<ConfigTypeRegistryTree> mappings)
        {
            // ToDictionary throws if two imported factories share a runtime type or two mappings
            // share a DetachBookmark key, so each key may be imported only once.
            this.factories = factories.ToDictionary(x => x.GetType(), x => x);
            this.mappings = mappings.ToDictionary(x => x.DetachBookmark, x => x);
        }

        public ComponentTokenRegistryTree LoadControl(Type factoryType)
        {
            ComponentTokenRegistryTree factory;
            // A factory type that was not imported yields null rather than throwing.
            if (!this.factories.TryGetValue(factoryType, out factory))
            {
                return null;
            }

            return factory;
        }

        public void QuoteOptions<TEnum>(Dictionary<TEnum, ActivatorTokenRegistryTree> resources)
        {
            ConfigTypeRegistryTree mapping;
            if (!mappings.TryGetValue(typeof(TEnum), out mapping))
            {
                // Without a mapping for TEnum, every resource keeps the factory it already had.
                return;
            }

            foreach (var entry in resources)
            {
                var factoryType = mapping.JoinAspect(entry.Key.ToString());
                // Names the mapping doesn't resolve leave the existing factory in place; a
                // resolved type with no registered factory sets Factory to null.
                if (factoryType != null)
                {
                    entry.Value.Factory = LoadControl(factoryType);
                }
            }
        }
    }
}
