/*
 * Maps each regularity a specifier reports, in order, to the address of its sub-host. A
 * NullReferenceException, such as one from a null sub-host, is traced as an error and then
 * rethrown with its original stack.
 */
namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.RehearseMode;

    internal static class PackageSerializerActivityService
    {
        public static Address[] BuildMemory(this ISpecifiesRehearsalPaths dispatcher)
        {
            try
            {
                return dispatcher.Regularities.Select(dispatcher.GetSubHostMappedToRegularity).Select(sup => sup.Address).ToArray();
            }
            catch (NullReferenceException)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");

                throw;
            }
        }
    }
}
