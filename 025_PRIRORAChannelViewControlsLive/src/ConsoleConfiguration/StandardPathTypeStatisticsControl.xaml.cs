/*
 * Two handlers flip visibility flags on a PathCollectionViewModel held as the DataContext.
 * ToggleExpansion flips ExpandedStatisticsVisible and ToggleList flips PathInstancesVisible. Both
 * return without effect when the DataContext is null or of another type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for StandardPathTypeStatisticsControl.xaml
    /// </summary>
    public partial class StandardPathTypeStatisticsControl : UserControl
    {
        public StandardPathTypeStatisticsControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Its (object, EventArgs) signature lets it handle any event whose arguments derive from
        /// EventArgs.
        /// </summary>
        public void ToggleExpansion(object sender, EventArgs e)
        {
            var model = DataContext as PathCollectionViewModel;
            if (model == null)
            {
                return;
            }
            model.ExpandedStatisticsVisible = !model.ExpandedStatisticsVisible;            
        }

        /// <summary>
        /// Each call inverts the current value, so two calls restore the original visibility.
        /// </summary>
        void ToggleList(object sender, EventArgs e)
        {
            var model = DataContext as PathCollectionViewModel;
            if (model == null)
            {
                return;
            }
            model.PathInstancesVisible = !model.PathInstancesVisible; 
        }
    }
}
