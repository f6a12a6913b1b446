/*
 * Maps each regularity a specifier reports to its sub-host and collects the sub-host addresses in
 * the same order as the regularities.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    internal static class PluginListDatabaseEditor
    {
        public static Address[] RegisterTreeNode(this ISpecifiesRehearsalPaths specifier)
        {
            try { return specifier.Regularities.Select(specifier.GetSubHostMappedToRegularity).Select(delegate(SubHost subHost) { return subHost.Address; }).ToArray(); }
            catch (NullReferenceException)
            {
                // A regularity with no sub-host makes the Address read throw
                // NullReferenceException, which is traced as an error and then rethrown unchanged.
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");
                throw;
            }
        }
    }
}
