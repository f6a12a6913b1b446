/*
 * Code-behind for a path-type statistics panel. Its two handlers each flip one visibility flag on
 * the PathCollectionViewModel in the DataContext: ExpandedStatisticsVisible for the expanded
 * statistics and PathInstancesVisible for the instance list. Each does nothing when the
 * DataContext is of another type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.FrontPanel.Controls.ConsoleConfiguration
{
    public partial class StandardPathTypeStatisticsControl : UserControl
    {
        public StandardPathTypeStatisticsControl()
        {
            InitializeComponent();
        }

        public void ToggleExpansion(object sender, EventArgs e)
        {
            PathCollectionViewModel viewModel = DataContext as PathCollectionViewModel;
            if (viewModel == null) return;
            viewModel.ExpandedStatisticsVisible = !viewModel.ExpandedStatisticsVisible;
        }

        private void ToggleList(object sender, EventArgs e)
        {
            PathCollectionViewModel viewModel = DataContext as PathCollectionViewModel;
            if (viewModel == null) return;
            viewModel.PathInstancesVisible = !viewModel.PathInstancesVisible;
        }
    }
}
