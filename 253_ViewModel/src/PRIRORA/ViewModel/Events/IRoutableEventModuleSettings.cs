using PRIRORA.Routing.ViewModels;
using PRIRORA.ViewModel.Routing;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// The settings of an event module that is routed (a GPI source, a MIDI destination), written
    /// from its callers, 109's EventManagerViewModel and the routable settings: the event manager
    /// hands them the routing panel of the module and the query of the domains routed to it, and
    /// starts and stops that query.
    /// </summary>
    public interface IRoutableEventModuleSettings
    {
        SingleSubjectRoutingViewModel Routing { get; set; }

        RoutedDomainsQueryViewModel RoutedDomainsQueryViewModel { get; set; }

        /// <summary>
        /// Queries the domains routed to the module.
        /// </summary>
        void StartQuery();

        /// <summary>
        /// Stops the query of the domains routed to the module.
        /// </summary>
        void StopQuery();
    }
}
