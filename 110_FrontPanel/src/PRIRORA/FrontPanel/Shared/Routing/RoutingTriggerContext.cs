/*
 * Links a trigger's invoker element to the routing view model that is the target's DataContext. It
 * follows the target's DataContext changes, and whenever the view model or the invoker changes it
 * resets the view model's grouping mode and gives it the invoker's routing point. The target is
 * shown only while an invoker is present.
 */
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.ViewModel.Routing;
using System.Windows;

namespace PRIRORA.FrontPanel.Shared.Routing
{
    public class RoutingTriggerContext : TriggerContext
    {
        private RoutingSubjectRoutingViewModel routingViewModel;

        public RoutingTriggerContext()
        {
        }

        public RoutingSubjectRoutingViewModel RoutingViewModel
        {
            get { return routingViewModel; }

            private set {
                // Returns early on the same instance, so the change handler runs only on a real
                // change.
                if (routingViewModel == value)
                {
                    return;
                }

                RoutingSubjectRoutingViewModel source = routingViewModel;

                routingViewModel = value;

                HandleRoutingViewModelChanged(source);
            }
        }

        private void UpdateRoutingViewModel()
        {
            // A DataContext of any other type, or no target, gives null.
            RoutingViewModel = (Target != null ? Target.DataContext as RoutingSubjectRoutingViewModel : null);
        }

        /// <summary>
        /// Virtual hook that receives the previous view model. The base version applies the context
        /// to the new one.
        /// </summary>
        protected virtual void HandleRoutingViewModelChanged(RoutingSubjectRoutingViewModel oldRoutingViewModel)
        {
            ApplyContextToViewModel();
        }

        protected override void HandleInvokerElementChanged(FrameworkElement oldInvokerElement)
        {
            base.HandleInvokerElementChanged(oldInvokerElement);

            // The invoker's routing point is pushed before the visibility is updated.
            ApplyContextToViewModel();
            UpdateTargetVisibility();
        }

        protected override void HandleTargetChanged(FrameworkElement oldTarget)
        {
            base.HandleTargetChanged(oldTarget);

            if (oldTarget != null)
            {
                // Unsubscribes the old target, so its DataContext changes no longer replace the
                // view model.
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
        /// Does nothing without a view model. With no invoker, the point is set to Invalid.
        /// </summary>
        protected virtual void ApplyContextToViewModel()
        {
            RoutingSubjectRoutingViewModel routingViewModel = RoutingViewModel;
            if (routingViewModel == null)
            {
                return;
            }

            RoutingAssignerArgs.IoRoutingPoint routingPoint;

            if (InvokerElement != null)
            {
                routingPoint = PRIRORA.GUIFramework.Assigner.Routing.GetSubjectRoutingPoint(InvokerElement);
            }
            else
            {
                routingPoint = RoutingAssignerArgs.IoRoutingPoint.Invalid;
            }

            // The grouping mode is reset before the new point is set.
            routingViewModel.SetDefaultDomainGroupingMode();
            routingViewModel.SubjectRoutingPoint = routingPoint;
        }

        private void UpdateTargetVisibility()
        {
            FrameworkElement target = Target;
            if (target == null)
            {
                return;
            }

            // Collapsed whenever there is no invoker.
            target.Visibility = (InvokerElement != null ? Visibility.Visible : Visibility.Collapsed);
        }

        private void Target_DataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            UpdateRoutingViewModel();
        }
    }
}
