/*
 * Code-behind that passes the apply and clear-time button clicks to the AutoTransitionViewModel
 * held in DataContext, which does the actual work.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails
{
    /// <summary>
    /// Interaction logic for CueAutoTransitionControl.xaml
    /// </summary>
    public partial class CueAutoTransitionControl : UserControl
    {
        public CueAutoTransitionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When DataContext is null or another type, the cast gives null, so these clicks do
        /// nothing.
        /// </summary>
        private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as AutoTransitionViewModel)?.Apply();
        }

        private void ClearTimeButton_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as AutoTransitionViewModel)?.ClearTime();
        }
    }
}
