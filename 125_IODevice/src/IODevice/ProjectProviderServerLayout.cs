/*
 * Turns the token map of an enum type into a component list, creating one object per member from
 * its token's factory with a connection bound to the given host. Members whose token has no
 * factory map to null, and the dictionary passed to the list holds every member of the enum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.IODevice
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ProjectProviderServerLayout : IPartImportsSatisfiedNotification
    {
        [Import(RequiredCreationPolicy = CreationPolicy.Shared)]
        private DockingPaneCollectionServerLayout parameterProfiler;

        public ComponentListServerLayout<TEnum> SearchPartition<TEnum>(ReferenceSerializerServerLayout host)
            where TEnum : struct
        {
            // Throws when composition did not supply the profiler import.
            if (this.parameterProfiler == null)
            {
                throw new InvalidOperationException("Parameter profiler is unavailable");
            }

            // Type.ToString gives the full type name, so member Red of an enum Ns.Color gets the
            // connection name "Ns.Color.Red".
            var prefix = typeof (TEnum) + ".";

            var tokens = this.parameterProfiler.SearchPartition<TEnum>();

            Func<TEnum, ProjectTokenServerLayout, GroupEventArgsServerLayout> create =
                (value, token) =>
                    {
                        if (token.Factory == null)
                        {
                            return null;
                        }

                        var factory = token.Factory;

                        var connection = new ConnectionTreeServerLayout();

                        connection.Host = host;

                        connection.Name = prefix + value;

                        // Each factory call gets its own copy of the cached behaviours array.
                        return factory.LoadPage(connection, (object[]) token.Behaviours.Clone());
                    };

            return new ComponentListServerLayout<TEnum>(
                tokens.ToDictionary(GetKey<TEnum>, pair => create(pair.Key, pair.Value)));
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
        }

        private static TEnum GetKey<TEnum>(KeyValuePair<TEnum, ProjectTokenServerLayout> pair)
            where TEnum : struct
        {
            return pair.Key;
        }
    }
}
