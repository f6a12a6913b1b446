/*
 * Maps every regularity of a specifier to the address of its sub-host. When a null sub-host makes
 * the address lookup fail, it logs an error and rethrows.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode {
    static class PluginListConditionInfo {
        public static PRIRORA.SolraLor.Address[] ProcessPlugin(this ISpecifiesRehearsalPaths specifier) {
            try {
                // ToArray forces the lazy query to run inside the try, so a failure is caught here
                // rather than later.
                return
                    specifier.
                    Regularities.
                    Select(specifier.GetSubHostMappedToRegularity).
                    Select(q => q.Address).
                    ToArray();
            }
            catch (NullReferenceException) {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");
                throw;
            }
        }
    }
}
