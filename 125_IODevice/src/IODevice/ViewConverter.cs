/*
 * Maps every value of an enum to a ServerEditor made by that value's factory. ReduceSelection
 * takes the per-value ResourceResolver map from the shared ActionInvoker and runs each entry
 * through a FactoryBuilder. The FactoryBuilder names the value, attaches the given host and calls
 * the resolver's Factory with a copy of its behaviours. Values without a Factory map to null, and
 * the result is wrapped in a DirectoryLayout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IODevice {
    /// <summary>one typed device factory container which exports a
    /// factory per device enum value</summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    public sealed class ViewConverter : IPartImportsSatisfiedNotification {
        [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
        private ActionInvoker factoryInfoCache;

        public DirectoryLayout<TEnum> ReduceSelection<TEnum>(
            EmulatorQueue host) where TEnum : struct {
            var builder = new FactoryBuilder<TEnum>();
            builder.host = host;
            // MEF composition fills this import; an instance created any other way has no
            // ActionInvoker and throws here.
            if (factoryInfoCache == null) {
                throw new InvalidOperationException();
            }
            Type enumType = typeof(TEnum);
            // Type.ToString gives the full type name, so value Red of a type Ns.Color is named
            // Ns.Color.Red.
            builder.namePrefix = enumType + ".";
            builder.build = builder.Build;

            return
              new DirectoryLayout<TEnum>(
                factoryInfoCache.ReduceSelection<TEnum>().ToDictionary<KeyValuePair<TEnum,
                  ResourceResolver>, TEnum, ServerEditor>(GetKey<TEnum>,
                  builder.BuildEntry));
        }

        #region IPartImportsSatisfiedNotification Members

        void IPartImportsSatisfiedNotification.OnImportsSatisfied() {}

        #endregion
        private static TEnum GetKey<TEnum>(KeyValuePair<TEnum,
            ResourceResolver> entry) where TEnum : struct {
            return entry.Key;
        }

        private sealed class FactoryBuilder<T0> where T0 : struct {
            public string namePrefix;
            public Func<T0, ResourceResolver, ServerEditor> build;

            public EmulatorQueue host;

            public FactoryBuilder() {}

            public ServerEditor Build(T0 value, ResourceResolver info) {
                if (info.Factory == null) {
                    return null;
                }
                TeltanexDictionary factory = info.Factory;
                AssistantInfo assistant = new AssistantInfo();
                assistant.Host = host;
                assistant.Name = namePrefix + value.ToString();
                // The cloned array stops the factory from altering the cached resolver's
                // behaviours, which later calls reuse; the clone is shallow, so the attribute
                // objects themselves are shared.
                return factory.AttachFile(assistant, (object[])info.Behaviours.Clone());
            }

            public ServerEditor BuildEntry(KeyValuePair<T0,
                ResourceResolver> entry) {
                return build(entry.Key, entry.Value);
            }
        }
    }
}
