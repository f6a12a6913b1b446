using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Common
{
  /// <summary>
  /// The routing menu that a screen shows over itself (its data context is the screen's routing
  /// view model); its close button hides it.
  /// </summary>
  public partial class RoutingMenu : UserControl
  {
    public RoutingMenu()
    {
      this.InitializeComponent();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      this.Visibility = Visibility.Collapsed;
    }
  }
}
