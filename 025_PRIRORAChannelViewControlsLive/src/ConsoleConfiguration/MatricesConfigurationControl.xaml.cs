/*
 * Code-behind for a matrices configuration control: a left mouse press or touch anywhere in it
 * makes its MatricesViewModel the current selected path collection, and the expand button's click
 * flips its own Checked state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for MatricesConfigurationControl.xaml
    /// </summary>
    public partial class MatricesConfigurationControl : UserControl
    {
        public MatricesConfigurationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Preview events tunnel down before the children see the input, so the selection happens
        /// even when a child handles the press.
        /// </summary>
        private void Matrices_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetAsCurrentSelectedPathCollection();
        }

        private void Matrices_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            SetAsCurrentSelectedPathCollection();
        }
        
        public void SetAsCurrentSelectedPathCollection()
        {
            var matricesViewModel  = DataContext as MatricesViewModel;
            // Nothing happens while the data context is not a MatricesViewModel, such as before it
            // is set.
            if (matricesViewModel == null)
            {
                return;
            }   
            matricesViewModel.SetAsCurrentSelectedPathCollection();
        }

        private void ExpandMatricesButton_OnClick(object sender, RoutedEventArgs e)
        {
            ExpandMatricesButton.Checked = ! ExpandMatricesButton.Checked;
        }
    }
}
