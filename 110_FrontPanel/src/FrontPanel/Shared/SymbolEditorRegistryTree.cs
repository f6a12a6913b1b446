/*
 * Extends the routing context with a matrix input set as a dependency property. A change to
 * MatrixInput validates display state outside the designer and reruns InsertPane. That override
 * first sets the I/O routing point through the base. Then, for a SingleSubjectRoutingViewModel and
 * a non-null input, it passes the input's regularity, regular and input number.
 */
namespace FrontPanel.Shared
{
    using System.ComponentModel;
    using System.Windows;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ViewModel.Routing;

    public class SymbolEditorRegistryTree : MemoryListRegistryTree
    {
        public static readonly DependencyProperty MatrixInputProperty = DependencyProperty.Register(
            "MatrixInput", typeof(MatrixInputValueEventArgs), typeof(SymbolEditorRegistryTree),
            new PropertyMetadata((d, e) => ((SymbolEditorRegistryTree)d).HandleContextChanged()));

        public MatrixInputValueEventArgs MatrixInput
        {
            get
            {
                return (MatrixInputValueEventArgs)GetValue(MatrixInputProperty);
            }
            set
            {
                SetValue(MatrixInputProperty, value);
            }
        }

        void HandleContextChanged()
        {
            ApplyContextToViewModel();
        }

        void ApplyContextToViewModel()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                ValidateDisplayState();

            InsertPane();
        }

        /// <summary>
        /// Because the base class also calls InsertPane when the view model or the invoker changes,
        /// those events reapply the matrix input too.
        /// </summary>
        protected override void InsertPane()
        {
            base.InsertPane();

            var viewModel = RoutingViewModel as SingleSubjectRoutingViewModel;
            if (viewModel == null)
                return;

            var input = MatrixInput;
            if (input != null)
                viewModel.SetRoutingProperties(input.Regularity, input.Regular, input.InputNumber);
        }
    }
}
