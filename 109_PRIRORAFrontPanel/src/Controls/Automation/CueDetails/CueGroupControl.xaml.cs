/*
 * Code-behind that turns a click on a group element into a group selection on the GroupViewModel
 * in DataContext. Clicking the group that is already selected sends 0 instead, so the same click
 * toggles it off.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails
{
    /// <summary>
    /// Interaction logic for CueGroupControl.xaml
    /// </summary>
    public partial class CueGroupControl : UserControl
    {
        public CueGroupControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Example: with SelectedCueGroup at 3, clicking id 3 calls SetGroup(0), while clicking id
        /// 5 calls SetGroup(5). Nothing happens without a GroupViewModel.
        /// </summary>
        private void SetGroup(int id)
        {
            var viewModel = DataContext as GroupViewModel;
            if (viewModel != null)
            {
                (DataContext as GroupViewModel).SetGroup(viewModel.SelectedCueGroup == id ? 0 : id);
            }
        }

        private void Group_OnClick(object sender, RoutedEventArgs e)
        {
            var sendingElement = sender as FrameworkElement;
            // Only a sender whose own DataContext is a GroupIdViewModel supplies an id; other
            // senders are ignored.
            if (sendingElement != null && sendingElement.DataContext is GroupViewModel.GroupIdViewModel)
            {
                SetGroup((sendingElement.DataContext as GroupViewModel.GroupIdViewModel).GroupId);
            }
        }
    }
}
