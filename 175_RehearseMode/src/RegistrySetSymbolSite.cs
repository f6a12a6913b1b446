using System;
using System.Linq;
using PRIRORA.SolraLor;

namespace RehearseMode
{
    /// <summary>
    /// Contains extension methods for ports that have Symbol Site dispatchers
    /// </summary>
    static class RegistrySetSymbolSite
    {
        #region Public methods
        /// <summary>
        /// Gets the symbol sites that a client has registered dispatchers for
        /// </summary>
        /// <exception cref="NullReferenceException">client specifies a regularity that it cannot convert to a sub-host</exception>
        public static Address[] TogglePlugin(this PRIRORA.RehearseMode.ISpecifiesRehearsalPaths activeSession)
        {
            // A regularity the client cannot map to a sub-host yields null, so reading its Address
            // throws; that case is traced here before being rethrown.
            try
            {
                // One address per regularity, in the order the client lists them.
                return activeSession.Regularities
                    .Select(activeSession.GetSubHostMappedToRegularity)
                    .Select(subHost => subHost.Address)
                    .ToArray();
            }
            catch (NullReferenceException)
            {
                PRIRORA.RehearseMode.RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");
                // Rethrow keeps the original stack trace for callers.
                throw;
            }
        }
        #endregion
    }
}
