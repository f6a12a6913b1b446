/*
 * Flips two display flags on the PathCollectionViewModel found in the DataContext: one handler
 * toggles ExpandedStatisticsVisible and the other toggles PathInstancesVisible. Both handlers do
 * nothing when the DataContext is not that view model.
 */
using System;
using System.Windows;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for OtherPathTypeStatisticsControl.xaml
    /// </summary>
    public partial class OtherPathTypeStatisticsControl
    {
        public OtherPathTypeStatisticsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Public, unlike ToggleList. It ignores its sender and event arguments, so it can be wired
        /// to any event with this signature.
        /// </summary>
        public void ToggleExpansion(object sender, EventArgs e)
        {
            PathCollectionViewModel pathCollectionViewModel = DataContext as PathCollectionViewModel;
            if (pathCollectionViewModel == null) return;
            pathCollectionViewModel.ExpandedStatisticsVisible = !pathCollectionViewModel.ExpandedStatisticsVisible;
        }

        private void ToggleList(object sender, EventArgs e)
        {
            PathCollectionViewModel pathCollectionViewModel = DataContext as PathCollectionViewModel;
            if (pathCollectionViewModel == null) return;
            pathCollectionViewModel.PathInstancesVisible = !pathCollectionViewModel.PathInstancesVisible;
        }
    }
}
