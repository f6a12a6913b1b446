/*
 * Keeps two section buttons, settings copy and bus-feed copy, so that exactly the clicked one is
 * checked. The panel listens to the view model's BusFeedCopySourceRegularitiesChanged. If the
 * bus-feed section is selected while the panel is visible and bus-feed copy is no longer
 * available, it falls back to the settings section. The constructor hooks Loaded, Unloaded and
 * DataContextChanged so that a single subscription follows the current DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.ChannelCopy;

namespace PRIRORA.SetupMenu.Controls.Live
{
    /// <summary>
    /// Interaction logic for PathCopyPanel.xaml
    /// </summary>
    public partial class PathCopyPanel : UserControl
    {
        /// <summary>
        /// Non-null only while subscribed to this view model's event; AssignViewModelListeners uses
        /// it to avoid subscribing twice.
        /// </summary>
        private PathListLinkingAndCopyingViewModel viewModel;

        public PathCopyPanel()
        {
            InitializeComponent();

            this.Loaded += PathCopyPanel_Loaded;
            this.Unloaded += PathCopyPanel_Unloaded;
            this.DataContextChanged += PathCopyPanel_DataContextChanged;
        }

        private void PathCopyPanel_Loaded(object sender, RoutedEventArgs e)
        {
            AssignViewModelListeners();
        }

        private void PathCopyPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            ClearViewModelListeners();
        }

        private void PathCopyPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clearing first moves the subscription to the new DataContext; assigning alone would
            // be skipped while the old view model is still held.
            ClearViewModelListeners();
            AssignViewModelListeners();
        }

        private void AssignViewModelListeners()
        {
            PathListLinkingAndCopyingViewModel pathListLinkViewModel = DataContext as PathListLinkingAndCopyingViewModel;
            if (pathListLinkViewModel != null && viewModel == null)
            {
                pathListLinkViewModel.BusFeedCopySourceRegularitiesChanged += ViewModel_BusFeedCopySourceRegularitiesChanged;
                viewModel = pathListLinkViewModel;
            }
        }

        private void ViewModel_BusFeedCopySourceRegularitiesChanged(object sender, EventArgs e)
        {
            // Acts only when the panel is visible and the bus-feed section is the checked one;
            // otherwise changes are ignored.
            if (IsVisible && BusFeedCopyButton.Checked)
            {
                if (viewModel == null || !viewModel.BusFeedCopyIsAvailable)
                {
                    //Bus feed is invalid, kill bus sources
                    CopySectionButton_Click(SettingsCopyButton, null);
                }
            }
        }

        private void ClearViewModelListeners()
        {
            if (viewModel != null)
            {
                viewModel.BusFeedCopySourceRegularitiesChanged -= ViewModel_BusFeedCopySourceRegularitiesChanged;
                viewModel = null;
            }
        }

        /// <summary>
        /// Checks exactly the button passed as sender and unchecks the other. Passing
        /// SettingsCopyButton, as the handler above does, selects settings; a sender that is
        /// neither button unchecks both.
        /// </summary>
        private void CopySectionButton_Click(Object sender, RoutedEventArgs e)
        {
            this.SettingsCopyButton.Checked = this.SettingsCopyButton.Equals(sender);
            this.BusFeedCopyButton.Checked = this.BusFeedCopyButton.Equals(sender);
        }
    }
}
