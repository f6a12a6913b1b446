using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// Static class extending <see cref="ISpecifiesRehearsalPaths"/>
    /// </summary>
    static class ServerInfoBuilderType
    {
        /// <summary>
        /// Gets an array of Address that are affected by rehearse mode
        /// </summary>
        /// <param name="settings">RehearseMode settings being tested</param>
        /// <returns>Array of Address of the sub-hosts mapped to the settings' regularities</returns>
        public static Address[] ClearCommand(this ISpecifiesRehearsalPaths settings)
        {
            // The query is lazy, so any exception from GetSubHostMappedToRegularity or GetAddress
            // surfaces inside ToArray, within this try.
            try
            {
                var subnets = from r in settings.Regularities
                              select settings.GetSubHostMappedToRegularity(r);
                return subnets.Select(GetAddress).ToArray();
            }
            catch (NullReferenceException)
            {
                // A null sub-host makes GetAddress throw; the error is logged and rethrown
                // unchanged.
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");

                throw;
            }
        }
        private static Address GetAddress(SubHost e)
        {
            return e.Address;
        }
    }
}
