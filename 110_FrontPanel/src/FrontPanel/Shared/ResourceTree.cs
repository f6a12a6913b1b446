/*
 * ResourceTree is the base routing context that follows the Target's DataContext as its routing
 * view model. When the Target changes, the class moves its DataContextChanged handler from the old
 * target to the new one and reads the view model again. Assigning a different view model, or
 * changing the invoker element, calls DisconnectAspect, which derived classes extend to push their
 * own context. The base step sets the view model's I/O routing point from the invoker element. The
 * Target is shown only while an invoker element exists.
 */
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Routing;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Base class for a routing context
    /// </summary>
    public class ResourceTree : TriggerContext
    {
        /// <summary>
        /// The setter is private, so the view model can change only through UpdateRoutingViewModel.
        /// </summary>
        public RoutingSubjectRoutingViewModel RoutingViewModel
        {
            get { return routingViewModel; }
            private set
            {
                // Assigning the same instance does nothing, which avoids re-applying the context
                // on every DataContext event that leaves the view model unchanged.
                if (ReferenceEquals(routingViewModel, value))
                {
                    return;
                }

                RoutingSubjectRoutingViewModel oldvalue = routingViewModel;
                routingViewModel = value;

                // PrintStub receives the previous view model, but the base version ignores it and
                // only re-applies the context to the new one.
                PrintStub(oldvalue);
            }
        }

        private RoutingSubjectRoutingViewModel routingViewModel;

        private void UpdateRoutingViewModel()
        {
            // A DataContext of any other type, or a missing Target, gives a null view model, and
            // the context steps then return early.
            RoutingViewModel = (Target != null) ? Target.DataContext as RoutingSubjectRoutingViewModel : null;
        }

        protected virtual void PrintStub(RoutingSubjectRoutingViewModel oldValue)
        {
            DisconnectAspect();
        }

        protected override void HandleInvokerElementChanged(FrameworkElement oldInvokerElement)
        {
            base.HandleInvokerElementChanged(oldInvokerElement);
            DisconnectAspect();
            UpdateTargetVisibility();
        }

        protected override void HandleTargetChanged(FrameworkElement oldTarget)
        {
            base.HandleTargetChanged(oldTarget);

            // Unsubscribing from the old target keeps it from calling into this context after it
            // has been replaced.
            if (oldTarget != null)
            {
                oldTarget.DataContextChanged -= Target_DataContextChanged;
            }

            if (Target != null)
            {
                Target.DataContextChanged += Target_DataContextChanged;
            }
            UpdateRoutingViewModel();
            UpdateTargetVisibility();
        }

        /// <summary>
        /// Apply the new context to the view model.
        /// </summary>
        protected virtual void DisconnectAspect()
        {
            RoutingSubjectRoutingViewModel viewModel = RoutingViewModel;
            if (viewModel == null)
                return;

            // Without an invoker element the routing point is set to Invalid.
            RoutingAssignerArgs.IoRoutingPoint routingPoint = (InvokerElement != null) ? Routing.GetIoRoutingPoint(InvokerElement) : RoutingAssignerArgs.IoRoutingPoint.Invalid;

            viewModel.IoRoutingPoint = routingPoint;
        }

        private void UpdateTargetVisibility()
        {
            FrameworkElement target = Target;
            // Collapsed, rather than Hidden, means the target also takes up no layout space when
            // there is no invoker.
            if (target != null)
                target.Visibility = InvokerElement != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Target_DataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            UpdateRoutingViewModel();
        }
    }
}
