using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.GenericControl.Grouping
{
    /// <summary>
    /// A component's masters and slaves of type T, from its grouping provider; none while it has no
    /// provider.
    /// </summary>
    public static class MasterSlaveGroupingComponentExtensions
    {
        public static IEnumerable<T> GetMasters<T>(this IMasterSlaveGroupingComponent component)
            where T : IMasterSlaveGroupingComponent
        {
            var provider = component.MasterSlaveGroupingProvider;
            return provider == null ? Enumerable.Empty<T>() : provider.GetMasters<T>();
        }

        public static IEnumerable<T> GetSlaves<T>(this IMasterSlaveGroupingComponent component)
            where T : IMasterSlaveGroupingComponent
        {
            var provider = component.MasterSlaveGroupingProvider;
            return provider == null ? Enumerable.Empty<T>() : provider.GetSlaves<T>();
        }
    }
}
