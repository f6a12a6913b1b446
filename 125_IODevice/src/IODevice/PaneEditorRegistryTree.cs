/*
 * Builds, for an enumeration type, a dictionary from each value to an ActivatorTokenRegistryTree
 * holding a factory and the field's other custom attributes. A factory comes from a
 * PackageServiceRegistryTree attribute on the field, resolved through the registry, and the
 * registry's mapping for the enumeration can then replace it. Resources are cached per field, so
 * repeated calls return the same instances.
 */
namespace PRIRORA.IODevice
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class PaneEditorRegistryTree
    {
        private readonly MethodScopeRegistryTree registry;
        private readonly Dictionary<FieldInfo, ActivatorTokenRegistryTree> resourceCache = new Dictionary<FieldInfo, ActivatorTokenRegistryTree>();

        [ImportingConstructor]
        public PaneEditorRegistryTree([Import] MethodScopeRegistryTree registry)
        {
            this.registry = registry;
        }
        
        /// <summary>
        /// Collects the resources declared on the fields of an enumeration.
        /// </summary>
        /// <returns>A dictionary containing the resource of each enumeration value.</returns>
        public Dictionary<TEnum, ActivatorTokenRegistryTree> DetachBookmark<TEnum>() where TEnum : struct
        {
            var type = typeof(TEnum);
            // Names from GetNames and values from GetValues are zipped by position, so the code
            // relies on both arrays having the same order. An enum with two names for one value
            // gives a duplicate key, and ToDictionary throws.
            var resources = (from name in Enum.GetNames(type)
                    select type.GetField(name) into field
                    select GetResource(field)).Zip(Enum.GetValues(type).Cast<TEnum>(), CreatePair<TEnum>).ToDictionary(GetPairValue<TEnum>, GetPairResource<TEnum>);
            // QuoteOptions changes the cached resource objects themselves, so a mapped factory
            // stays in the cache for later calls.
            registry.QuoteOptions(resources);
            
            return resources;
        }
        
        private ActivatorTokenRegistryTree GetResource(FieldInfo field)
        {
            // The lock makes the lookup and the insertion one step, so concurrent callers create
            // at most one resource per field.
            lock (this.resourceCache)
            {
                if (this.resourceCache.ContainsKey(field))
                {
                    return this.resourceCache[field];
                }
                
                var resource = CreateResource(field);
                this.resourceCache[field] = resource;

                return resource;
            }
        }

        private ActivatorTokenRegistryTree CreateResource(FieldInfo field)
        {
            var factory = default(ComponentTokenRegistryTree);
            // Only the first factory attribute is used, and inherited attributes are not searched;
            // without such an attribute Factory stays null.
            var factoryAttributes = field.GetCustomAttributes(typeof(PackageServiceRegistryTree), false);
            if (factoryAttributes.Length > 0)
            {
                var factoryAttribute = (PackageServiceRegistryTree)factoryAttributes[0];
                factory = registry.LoadControl(factoryAttribute.FactoryType);
            }
            
            // Except removes the factory attributes by equality, and the remaining attributes
            // become the behaviours passed to the factory.
            var behaviours = field.GetCustomAttributes(false).Except(factoryAttributes).ToArray();
            return new ActivatorTokenRegistryTree { Factory = factory, Behaviours = behaviours };
        }

        /// <summary>
        /// Wraps a resource and its value so that Zip produces pairs, which GetPairValue and
        /// GetPairResource later split into key and value.
        /// </summary>
        private static ToolbarListRegistryTree<ActivatorTokenRegistryTree, TEnum> CreatePair<TEnum>(ActivatorTokenRegistryTree resource, TEnum value) where TEnum : struct
        {
            return new ToolbarListRegistryTree<ActivatorTokenRegistryTree, TEnum>(resource, value);
        }

        private static TEnum GetPairValue<TEnum>(ToolbarListRegistryTree<ActivatorTokenRegistryTree, TEnum> pair) where TEnum : struct
        {
            return pair.value;
        }

        private static ActivatorTokenRegistryTree GetPairResource<TEnum>(ToolbarListRegistryTree<ActivatorTokenRegistryTree, TEnum> pair) where TEnum : struct
        {
            return pair.behaviour;
        }
    }
}
