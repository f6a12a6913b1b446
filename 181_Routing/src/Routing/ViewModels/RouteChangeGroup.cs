/*
 * Tracks whether any item in a labelled set is routed or has a change requested. It recomputes
 * this flag when it is built and again on each ChangeRequested event from its items.
 */
namespace Routing.ViewModels
{
    using System;
    using System.Linq;

    public class RouteChangeGroup
    {
        private readonly RouteChangeItem[] items;

        public RouteChangeGroup(string label, RouteChangeItem[] items)
        {
            Label = label;
            this.items = items;
            // The handlers are attached before the first evaluation, so any later request on an
            // item refreshes the flag.
            SubscribeToChanges();
            UpdateRouteMadeOrPending();
        }

        public string Label { get; private set; }

        public bool RouteMadeOrPending { get; private set; }

        private void SubscribeToChanges()
        {
            foreach (var item in items)
                item.ChangeRequested += OnChangeRequested;
        }

        /// <summary>
        /// Routed-state changes reach the group only through this event. An item raises it when its
        /// subject's routed flag changes while a request is pending, which clears the request.
        /// </summary>
        private void OnChangeRequested(object sender, EventArgs e)
        {
            UpdateRouteMadeOrPending();
        }

        private void UpdateRouteMadeOrPending()
        {
            if (items.Any(IsRoutedOrRequested))
                RouteMadeOrPending = true;
            else
                RouteMadeOrPending = false;
        }

        private static bool IsRoutedOrRequested(RouteChangeItem item)
        {
            // This simplifies to routed or requested. For example, routed false and requested true
            // gives true, and both false gives false.
            return item.RoutingQueryResult.SubjectIsRouted || item.IsChangeRequested && !item.RoutingQueryResult.SubjectIsRouted;
        }
    }
}
