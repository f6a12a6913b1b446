/*
 * Collects, in order, the sub-host address of each regularity a paths specifier reports. A
 * regularity mapped to a null sub-host makes reading Address throw; ToArray runs inside the try,
 * so that exception is traced as an error and rethrown unchanged.
 */
namespace RehearseMode
{
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.RehearseMode;

    internal static class PluginAttributeGroupAttribute
    {
        public static Address[] CloseActivator(this ISpecifiesRehearsalPaths pathsSpecifier)
        {
            try
            {
                return pathsSpecifier.Regularities.Select(pathsSpecifier.GetSubHostMappedToRegularity).Select(d => d.Address).ToArray();
            }
            catch (System.NullReferenceException)
            {
                RehearsalEnvironment.Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");
                throw;
            }
        }
    }
}
