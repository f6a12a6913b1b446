using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for NoDevicePortView.xaml
  /// </summary>
  public partial class NoDevicePortView : HeaderedContentControl
  {
    /// <summary>
    /// Loads the matching XAML; named elements stay null until this runs.
    /// </summary>
    public NoDevicePortView()
    {
      InitializeComponent();
    }
  }
}
