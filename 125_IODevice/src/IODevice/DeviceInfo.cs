/*
 * Builds DomainSettings for enum T by mapping each value to a DeploymentManager. The manager is
 * made by the value's factory from ClassificationScope, hosted in the given RegistrySet and named
 * after the value.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class DeviceInfo : IPartImportsSatisfiedNotification
    {
        [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
        private ClassificationScope enumDevicesScope;

        public DomainSettings<T> Settings<T>(RegistrySet parameters) where T : struct
        {
            // The scope is only set once the part has been composed by import.
            if (enumDevicesScope == null)
                throw new InvalidOperationException();

            // Create dictionary of classification ids and their communication parameters.

            var enumType = typeof(T);
            // For a value A of enum Ns.Kind this gives the prefix "Ns.Kind.", and the name becomes
            // "Ns.Kind.A".
            string typeName = enumType.ToString() + ".";
            Func<T, ClassificationBehaviours, DeploymentManager> makeParameter = (id, items) =>
            {
                var factory = items.Factory;
                // A value without a factory still gets an entry, mapped to null.
                if (factory == null)
                    return null;
                var pars = new FileFactory()
                {
                    Host = parameters,
                    Name = typeName + id.ToString(),
                };
                // The cached behaviours array is shared, so each call gets its own shallow copy.
                return factory.RebuildNode(pars, 
                    (object[])items.Behaviours.Clone());
            };
            var behaviours = enumDevicesScope.Behaviours<T>();

            var rs = behaviours.ToDictionary(item => item.Key, item => makeParameter(item.Key, item.Value));

            return new DomainSettings<T>(rs);
        }


        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
        }
    }
}
