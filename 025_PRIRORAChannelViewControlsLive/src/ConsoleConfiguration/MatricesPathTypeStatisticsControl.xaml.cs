/*
 * Code-behind for a statistics control whose ToggleList handler shows or hides the path instance
 * list by flipping PathInstancesVisible on its PathCollectionViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for MatricesPathTypeStatisticsControl.xaml
    /// </summary>
    public partial class MatricesPathTypeStatisticsControl : UserControl
    {
        public MatricesPathTypeStatisticsControl()
        {
            InitializeComponent();   
        }

        private void ToggleList(object sender, System.EventArgs e)
        {
            var viewModel = DataContext as PathCollectionViewModel;
            // Ignored for any other data context; each call inverts the flag, so two calls restore
            // it.
            if (viewModel == null)
            {
                return;
            }
            viewModel.PathInstancesVisible = ! viewModel.PathInstancesVisible;
        }
    }
}
