/*
 * Loads the XAML layout and, when the feed selection button is clicked, asks the bound channel
 * view model's BusSends to attach its feed context menu to the clicked element.
 */
using ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.GUIFramework.Assigner;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for ChannelDetailsBusView.xaml
    /// </summary>
    public partial class ChannelDetailsBusView : UserControl
    {
        public ChannelDetailsBusView()
        {
            InitializeComponent();
        }

        private void FeedSelectionButton_OnClick(object sender, RoutedEventArgs e)
        {
            // If the DataContext is any other type, the click is ignored; the sender is passed on
            // as a FrameworkElement, or as null if it is not one.
            if (DataContext is ChannelDetailsViewModel)
            {
                (DataContext as ChannelDetailsViewModel).BusSends.ApplyFeedContextMenuToElement(sender as FrameworkElement);
            }
        }
    }
}
