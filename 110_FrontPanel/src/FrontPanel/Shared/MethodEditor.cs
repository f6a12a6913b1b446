/*
 * MethodEditor is a routing context keyed by a matrix input. A change to MatrixInput checks the
 * display state outside the designer and then re-applies the context. The override first lets
 * ResourceTree set the I/O routing point. Then, if the view model is single-subject and
 * MatrixInput is set, it forwards the input's regularity, regular and input number.
 */
using System.ComponentModel;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Routing;

namespace FrontPanel.Shared
{
    public class MethodEditor : ResourceTree
    {
        #region DependencyProperties

        /// <summary>
        /// The change callback fires on every MatrixInput change, including a change to null.
        /// </summary>
        public static readonly DependencyProperty MatrixInputProperty = DependencyProperty.Register(
            "MatrixInput",
            typeof(MatrixInputValueEventArgs),
            typeof(MethodEditor),
            new PropertyMetadata((d, e) => ((MethodEditor)d).OnMatrixInputChanged()));

        public MatrixInputValueEventArgs MatrixInput
        {
            get { return (MatrixInputValueEventArgs)GetValue(MatrixInputProperty); }
            set { SetValue(MatrixInputProperty, value); }
        }
        private void OnMatrixInputChanged()
        {
            HandleContextChanged();
        }

        #endregion

        #region Private Methods

        private void HandleContextChanged()
        {
            // The designer skips validation but still applies the context.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                ValidateDisplayState();
            }
            DisconnectAspect();
        }

        /// <summary>
        /// Apply the new context to the view model.
        /// </summary>
        protected override void DisconnectAspect()
        {
            // The base step runs first, so the I/O routing point is set even when no matrix input
            // is given.
            base.DisconnectAspect();

            var viewModel = RoutingViewModel as SingleSubjectRoutingViewModel;
            if (viewModel == null)
                return;

            MatrixInputValueEventArgs matrixInput = MatrixInput;
            if (matrixInput != null)
            {
                // A null MatrixInput leaves the routing properties as they were.
                viewModel.SetRoutingProperties(matrixInput.Regularity, matrixInput.Regular, matrixInput.InputNumber);
            }
        }

        #endregion
    }
}
