/*
 * Groups six read-only services, a SeverityTraceSource, a NetManager and four registry trees, with
 * no methods; WindowSerializerRegistryTree.UnregisterEditor receives it as its context.
 */
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    public interface TeltanexFactoryRegistryTree
    {
        SeverityTraceSource urlList { get; }
        MethodSiteRegistryTree QuoteOptions { get; }
        NetManager NavigateSolution { get; }
        MenuDictionaryRegistryTree SplitStore { get; }
        StreamRegistryTree DisconnectDialog { get; }
        PluginProviderRegistryTree SortForm { get; }
    }
}
