/*
 * Code-behind for the matrices section. A left mouse press or a touch, caught in the preview
 * phase, tells the MatricesViewModel in the DataContext to make its path collection the current
 * selection. The expand button's click flips that button's own Checked state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.WpfCustomControls;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.FrontPanel.Controls.ConsoleConfiguration
{
    public partial class MatricesConfigurationControl : UserControl
    {
        public MatricesConfigurationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Preview events tunnel down from the root, so the selection is made even when a child
        /// control later handles the press.
        /// </summary>
        private void Matrices_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetAsCurrentSelectedPathCollection();
        }

        private void Matrices_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            SetAsCurrentSelectedPathCollection();
        }

        /// <summary>
        /// Public so other code can trigger the selection too. Does nothing when the DataContext is
        /// not a MatricesViewModel.
        /// </summary>
        public void SetAsCurrentSelectedPathCollection()
        {
            MatricesViewModel viewModel = DataContext as MatricesViewModel;
            if (viewModel == null) return;
            viewModel.SetAsCurrentSelectedPathCollection();
        }

        private void ExpandMatricesButton_OnClick(object sender, RoutedEventArgs e)
        {
            ExpandMatricesButton.Checked = !ExpandMatricesButton.Checked;
        }
    }
}
