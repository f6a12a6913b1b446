/*
 * Shared MEF part that turns an enumeration's resources into parameters for a host. DetachBookmark
 * gets the dictionary from values to resources from the imported PaneEditorRegistryTree. For each
 * value it calls the resource's factory with a name built from the enum type, a dot and the value,
 * and a copy of the resource's behaviours.
 */
namespace PRIRORA.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ServerScopeRegistryTree : IPartImportsSatisfiedNotification
    {
        [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
        private PaneEditorRegistryTree resourceProfiler;

        public PathSerializerRegistryTree<TEnum> DetachBookmark<TEnum>(DialogTokenRegistryTree host) where TEnum : struct
        {
            var factory = new ParameterFactory<TEnum>();
            factory.host = host;
            // The check runs after the host is set but before any resource is read, and it fails
            // when the import was not satisfied.
            if (resourceProfiler == null)
            {
                throw new InvalidOperationException("Parameter profiler is unavailable");
            }
            // For a value Red of an enum MyApp.Color, the parameter name becomes
            // "MyApp.Color.Red".
            factory.prefix = typeof(TEnum) + ".";
            factory.create = factory.CreateParameter;
            
            return new PathSerializerRegistryTree<TEnum>(resourceProfiler.DetachBookmark<TEnum>().ToDictionary(GetKey<TEnum>, factory.CreateFromEntry));
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
        }

        private static TEnum GetKey<TEnum>(KeyValuePair<TEnum, ActivatorTokenRegistryTree> entry) where TEnum : struct
        {
            return entry.Key;
        }

        private sealed class ParameterFactory<TEnum> where TEnum : struct
        {
            public string prefix;
            public Func<TEnum, ActivatorTokenRegistryTree, LineSiteRegistryTree> create;
            public DialogTokenRegistryTree host;
            public ParameterFactory()
            {
            }
            public LineSiteRegistryTree CreateParameter(TEnum value, ActivatorTokenRegistryTree resource)
            {
                // Values without a factory map to null entries; they stay in the dictionary rather
                // than being left out.
                if (resource.Factory == null)
                {
                    return null;
                }

                // The behaviours array is cloned, so each factory call gets its own array instead
                // of the one held by the cached resource.
                return resource.Factory.UnregisterEditor(new RegistryDictionaryRegistryTree { Host = host, Name = this.prefix + value }, (object[])resource.Behaviours.Clone());
            }
        
            public LineSiteRegistryTree CreateFromEntry(KeyValuePair<TEnum, ActivatorTokenRegistryTree> entry)
            {
                return create(entry.Key, entry.Value);
            }
        }
    }
}
