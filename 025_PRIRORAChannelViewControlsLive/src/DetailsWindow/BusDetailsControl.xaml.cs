/*
 * Loads the XAML layout and, on a button click, forwards a press to the bound bus view model's
 * InOut control when that model is unlocked.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for BusDetailsControl.xaml
    /// </summary>
    public partial class BusDetailsControl : UserControl
    {
        public BusDetailsControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var busDetailsVm = DataContext as BusDetailsViewModel;
            // The comparison with true makes a missing or non-BusDetailsViewModel DataContext and
            // a locked model both do nothing.
            if (busDetailsVm?.IsUnlocked == true)
            {
                busDetailsVm.InOut.SendPress();
            }
        }
    }
}
