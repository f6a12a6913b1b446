/*
 * Static predicates and one service call, used as method groups by the command bodies.
 * IsRoutedDomain and IsAnyRouted both read AnyIsRouted, and HasChildDomains requires ChildDomains
 * to be non-null.
 */
namespace Routing.ViewModels
{
    using PRIRORA.SolraLor;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Routing;

    /// <summary>
    /// Helper methods
    /// </summary>
    partial class ReferenceSettingsRegistryTree
    {
        private static bool IsSubjectRouted(ToolboxDictionaryRegistryTree viewModel)
        {
            return viewModel.SubjectIsRouted;
        }

        private static bool IsAnyRouted(ToolboxDictionaryRegistryTree viewModel)
        {
            return viewModel.AnyIsRouted;
        }

        private static void RequestUnmakeAllSubjectRoutes(IManualRoutingService service)
        {
            service.UnmakeAllSubjectRoutes();
        }

        private static bool IsRoutedDomain(ToolboxDictionaryRegistryTree viewModel)
        {
            return viewModel.AnyIsRouted;
        }

        private static bool HasChildDomains(ToolboxDictionaryRegistryTree viewModel)
        {
            return viewModel.ChildDomains.Count > 0;
        }
    }
}
