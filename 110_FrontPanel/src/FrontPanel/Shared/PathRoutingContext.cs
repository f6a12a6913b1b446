/*
 * Applies a path identity, set as a dependency property, to a single-subject routing view model.
 * Any change to PathId validates display state outside the designer and lets the base class apply
 * its context. It then passes the path's regularity and regular with a slave index of zero.
 */
namespace FrontPanel.Shared
{
    using System.ComponentModel;
    using System.Windows;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ViewModel.Routing;
    using PRIRORA.FrontPanel.Shared.Routing;

    public class PathRoutingContext : RoutingTriggerContext
    {
        public static readonly DependencyProperty PathIdProperty = DependencyProperty.Register(
            "PathId", typeof(RegularityRegularValueEventArgs), typeof(PathRoutingContext),
            new PropertyMetadata((d, e) => ((PathRoutingContext)d).HandlePathIdChanged()));

        public RegularityRegularValueEventArgs PathId
        {
            get
            {
                return (RegularityRegularValueEventArgs)GetValue(PathIdProperty);
            }
            set
            {
                SetValue(PathIdProperty, value);
            }
        }

        void HandlePathIdChanged()
        {
            RefreshContext();
        }

        void RefreshContext()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                ValidateDisplayState();

            ApplyContextToViewModel();
        }

        protected override void ApplyContextToViewModel()
        {
            base.ApplyContextToViewModel();

            var viewModel = RoutingViewModel as SingleSubjectRoutingViewModel;
            if (viewModel == null)
                return;

            var pathId = PathId;
            // A null PathId leaves the view model's routing properties as they were rather than
            // clearing them.
            if (pathId != null)
                viewModel.SetRoutingProperties(pathId.Regularity, pathId.Regular, 0);
        }
    }
}
