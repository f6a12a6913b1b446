using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for PortPairView.xaml
  /// </summary>
  public partial class PortPairView : HeaderedContentControl
  {
    /// <summary>
    /// Builds the visual tree declared in the matching XAML file.
    /// </summary>
    public PortPairView()
    {
      InitializeComponent();
    }
  }
}
