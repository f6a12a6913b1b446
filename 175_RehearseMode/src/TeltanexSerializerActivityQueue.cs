namespace RehearseMode
{
    using System;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.RehearseMode;

    /// <summary>
    /// Utility methods for ISpecifiesRehearsalPaths.
    /// </summary>
    internal static class TeltanexSerializerActivityQueue
    {
        /// <summary>
        /// Gets the addresses of the sub-hosts mapped to the regularities.
        /// </summary>
        /// <param name="rehearsalPathsSpecifier">
        /// The specifier that maps regularities to sub-hosts.
        /// </param>
        /// <returns>
        /// The addresses of the mapped sub-hosts.
        /// </returns>
        public static Address[] PublishDeployment(this ISpecifiesRehearsalPaths rehearsalPathsSpecifier)
        {
            try
            {
                // A regularity with no mapped sub-host yields null, so reading .Address throws
                // NullReferenceException; the message is traced and the exception rethrown
                // unchanged.
                return rehearsalPathsSpecifier.Regularities.Select(rehearsalPathsSpecifier.GetSubHostMappedToRegularity).Select(r => r.Address).ToArray();

            }
            catch (NullReferenceException)
            {

                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");
                throw;
            }
        }
    }
}
