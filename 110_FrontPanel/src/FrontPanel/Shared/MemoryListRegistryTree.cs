/*
 * Tracks a target element and an invoker element and keeps a routing view model in step with them.
 * When the target changes, the DataContextChanged subscription moves from the old target to the
 * new one. The target's DataContext, if it is a RoutingSubjectRoutingViewModel, becomes
 * RoutingViewModel. Replacing that view model runs UnregisterEditor, which by default calls
 * InsertPane to push the invoker's I/O routing point into it. A change of invoker reruns
 * InsertPane, and the target is visible only while an invoker is set.
 */
namespace FrontPanel.Shared
{
    using System.Windows;

    using PRIRORA.GUIFramework.Assigner;

    using PRIRORA.GUIUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ViewModel.Routing;

    public class MemoryListRegistryTree : TriggerContext
    {
        RoutingSubjectRoutingViewModel routingViewModel;

        public MemoryListRegistryTree()
        {
        }

        public RoutingSubjectRoutingViewModel RoutingViewModel
        {
            get
            {
                return routingViewModel;
            }
            private set
            {
                // Setting the same instance again does nothing, so InsertPane is not rerun for an
                // unchanged view model.
                if (ReferenceEquals(routingViewModel, value))
                    return;

                var oldViewModel = routingViewModel;
                routingViewModel = value;
                // The new view model is stored before this call, so overrides see it through
                // RoutingViewModel, while the old one is passed in.
                UnregisterEditor(oldViewModel);
            }
        }

        void UpdateRoutingViewModel()
        {
            // A DataContext of any other type, or a missing target, clears RoutingViewModel to
            // null.
            RoutingViewModel = Target != null ? Target.DataContext as RoutingSubjectRoutingViewModel : null;
        }

        protected virtual void UnregisterEditor(RoutingSubjectRoutingViewModel oldViewModel)
        {
            InsertPane();
        }

        protected override void HandleInvokerElementChanged(FrameworkElement oldInvokerElement)
        {
            base.HandleInvokerElementChanged(oldInvokerElement);
            InsertPane();
            UpdateTargetVisibility();
        }

        protected override void HandleTargetChanged(FrameworkElement oldTarget)
        {
            base.HandleTargetChanged(oldTarget);

            // Unhooking the old target first stops a replaced target's DataContext changes from
            // rewriting this view model.
            if (oldTarget != null)
                oldTarget.DataContextChanged -= Target_DataContextChanged;
            if (Target != null)
                Target.DataContextChanged += Target_DataContextChanged;

            UpdateRoutingViewModel();
            UpdateTargetVisibility();
        }

        protected virtual void InsertPane()
        {
            var routingViewModel = RoutingViewModel;

            if (routingViewModel == null)
                return;

            // Without an invoker the view model gets the Invalid routing point, so an earlier
            // point is not left in place.
            var ioRoutingPoint = (InvokerElement != null) ? Routing.GetIoRoutingPoint(InvokerElement) : RoutingAssignerArgs.IoRoutingPoint.Invalid;

            routingViewModel.IoRoutingPoint = ioRoutingPoint;
        }

        void UpdateTargetVisibility()
        {
            var target = Target;

            if (target == null)
                return;
            target.Visibility = InvokerElement != null ? Visibility.Visible : Visibility.Collapsed;
        }

        void Target_DataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            UpdateRoutingViewModel();
        }
    }
}
