/*
 * ActionOptions is a routing trigger context that carries one path identifier as a dependency
 * property. Any change to PathId re-checks the display state, except in the designer, and then
 * re-applies the context. The override runs the base step first and then, when the view model is a
 * SingleSubjectRoutingViewModel and PathId is set, passes the path's regularity and regular to
 * SetRoutingProperties with a fixed zero as the third value.
 */
using System.ComponentModel;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Routing;
using PRIRORA.FrontPanel.Shared.Routing;

namespace FrontPanel.Shared
{
    public class ActionOptions : RoutingTriggerContext
    {
        /// <summary>
        /// The change callback forwards every PathId change, including a change to null, into
        /// HandleContextChanged.
        /// </summary>
        public static readonly DependencyProperty PathIdProperty = DependencyProperty.Register(
            "PathId",
            typeof(RegularityRegularValueEventArgs),
            typeof(ActionOptions),
            new PropertyMetadata((d, e) => ((ActionOptions)d).OnPathIdChanged()));

        public RegularityRegularValueEventArgs PathId
        {
            get { return (RegularityRegularValueEventArgs)GetValue(PathIdProperty); }
            set { SetValue(PathIdProperty, value); }
        }

        private void OnPathIdChanged()
        {
            HandleContextChanged();
        }

        private void HandleContextChanged()
        {
            // In the designer the validation step is skipped, but the view model is still updated.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                ValidateDisplayState();
            }
            ApplyContextToViewModel();
        }

        /// <summary>
        /// Apply the new context to the view model.
        /// </summary>
        protected override void ApplyContextToViewModel()
        {
            base.ApplyContextToViewModel();

            var viewModel = RoutingViewModel as SingleSubjectRoutingViewModel;
            if (viewModel == null)
                return;

            RegularityRegularValueEventArgs pathId = PathId;
            if (pathId != null)
            {
                // Zero is always passed as the third argument here, whereas MethodEditor passes
                // the matrix input number in that position.
                viewModel.SetRoutingProperties(pathId.Regularity, pathId.Regular, 0);
            }
        }
    }
}
