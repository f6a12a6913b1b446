/*
 * Takes a snapshot of grouped addresses as a jagged array. It also flattens the groups, in order,
 * into one array that keeps only entries whose address is a component.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    internal abstract class PluginOptionsConditionInfo
    {
        protected PluginOptionsConditionInfo(IEnumerable<ToolbarTypeConditionInfo[]> addresses)
        {
            Addresses = addresses.ToArray();
            FlattenedAddresses = Addresses.SelectMany(a => a).Where(a => a.Address.IsComponent).ToArray();
        }

        public ToolbarTypeConditionInfo[][] Addresses { get; private set; }
        public ToolbarTypeConditionInfo[] FlattenedAddresses { get; private set; }
    }
}
