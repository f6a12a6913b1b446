/*
 * Wraps a routing query result as a view model, and the result's IsSelected flag serves as the
 * change request. Setting the request calls UncheckReferenceAndTestStream and then raises
 * ChangeRequested. A routed-state change on the subject clears the request.
 */
namespace Routing.ViewModels
{
    using System;
    using PRIRORA.UIFramework;

    public class RouteChangeItem : ViewModel
    {
        public RouteChangeItem(ToolboxDictionaryRegistryTree routingQueryResult)
        {
            RoutingQueryResult = routingQueryResult;
            RoutingQueryResult.SubjectIsRoutedChanged += OnSubjectIsRoutedChanged;
        }

        public ToolboxDictionaryRegistryTree RoutingQueryResult { get; private set; }

        public event EventHandler ChangeRequested;

        public bool IsChangeRequested
        {
            get
            {
                return RoutingQueryResult.IsSelected;
            }
            set
            {
                // The early return stops ChangeRequested from firing when nothing changed, for
                // example when a routed-state change arrives with no request pending.
                if (RoutingQueryResult.IsSelected == value) return;
                RoutingQueryResult.IsSelected = value;
                UncheckReferenceAndTestStream(nameof(IsChangeRequested));
                EventHandler handler = ChangeRequested;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This flag is independent of the wrapped result's IsSelected and triggers no call or
        /// event.
        /// </summary>
        public bool IsSelected { get; set; }

        private void OnSubjectIsRoutedChanged(object sender, EventArgs e)
        {
            IsChangeRequested = false;
        }
    }
}
