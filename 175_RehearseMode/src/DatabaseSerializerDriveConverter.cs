/*
 * Extension that turns each regularity of a rehearsal path specifier into the address of the
 * sub-host it is mapped to, keeping the order of Regularities.
 */
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    internal static class DatabaseSerializerDriveConverter
    {
        public static Address[] OrderResource(this ISpecifiesRehearsalPaths rehearsalPathsSpecifier)
        {
            try
            {
                return rehearsalPathsSpecifier.Regularities.Select(rehearsalPathsSpecifier.GetSubHostMappedToRegularity).Select(subHost => subHost.Address)
                    .ToArray();
            }
            catch (System.NullReferenceException)
            {
                // A null sub-host surfaces here as a NullReferenceException from subHost.Address;
                // it is traced, then rethrown with its stack trace intact.
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");
                throw;
            }
        }
    }
}
