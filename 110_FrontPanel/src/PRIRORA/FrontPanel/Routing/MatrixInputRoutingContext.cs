/*
 * Pushes a matrix input value, held in a WPF dependency property, into the base context's routing
 * view model. Each change runs RefreshContext, which validates the display state unless in design
 * mode and then applies the context. The input's regularity, regular and input number reach the
 * view model only when it is a SingleSubjectRoutingViewModel and the input is not null.
 */
using System.ComponentModel;
using System.Windows;

using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.Routing;
using PRIRORA.ViewModel.Routing;

namespace PRIRORA.FrontPanel.Routing
{
    public class MatrixInputRoutingContext : RoutingTriggerContext
    {
        public MatrixInputRoutingContext()
        {
        }

        /// <summary>
        /// WPF calls this callback only when the stored value changes, so assigning an equal value
        /// again does not refresh the context.
        /// </summary>
        public static readonly DependencyProperty MatrixInputProperty = DependencyProperty.Register(
            nameof(MatrixInput), 
            typeof(MatrixInputValueEventArgs), 
            typeof(MatrixInputRoutingContext), 
            new PropertyMetadata((d, e) => ((MatrixInputRoutingContext)d).OnMatrixInputChanged()));

        public MatrixInputValueEventArgs MatrixInput
        {
            get { return (MatrixInputValueEventArgs)GetValue(MatrixInputProperty); }
            set { SetValue(MatrixInputProperty, value); }
        }

        private void OnMatrixInputChanged()
        {
            RefreshContext();
        }

        private void RefreshContext()
        {
            // Validation is skipped in the designer, but the view model is still updated.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                ValidateDisplayState();
            }

            ApplyContextToViewModel();
        }

        protected override void ApplyContextToViewModel()
        {
            base.ApplyContextToViewModel();

            var self = RoutingViewModel as SingleSubjectRoutingViewModel;
            if (self == null)
            {
                return;
            }

            var value = MatrixInput;
            if (value != null)
            {
                self.SetRoutingProperties(value.Regularity, value.Regular, value.InputNumber);
            }
        }
    }
}
