using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for OfflineDeviceOnOnlinePortView.xaml
  /// </summary>
  public partial class OfflineDeviceOnOnlinePortView : HeaderedContentControl
  {
    /// <summary>
    /// Loads the matching XAML; named elements stay null until this runs.
    /// </summary>
    public OfflineDeviceOnOnlinePortView()
    {
      InitializeComponent();
    }
  }
}
