/*
 * Converts the stored query results with GroupFactoryRegistryTree.QuoteDisk, takes their
 * addresses, and sends them to UnmakeSubjectRoutes in a single call.
 */
namespace Routing.ViewModels
{
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Routing;

    partial class ReferenceSettingsRegistryTree
    {
        private sealed class UnmakeSubjectRoutesOperation
        {
            public ToolboxDictionaryRegistryTree[] queryResults;

            public void Execute(IManualRoutingService service)
            {
                service.UnmakeSubjectRoutes(GroupFactoryRegistryTree.QuoteDisk(this.queryResults).GetAddresses().ToArray());
            }
        }
    }
}
