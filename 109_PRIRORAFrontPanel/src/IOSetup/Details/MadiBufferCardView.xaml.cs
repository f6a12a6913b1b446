using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for MadiBufferCardView.xaml
  /// </summary>
  public partial class MadiBufferCardView : HeaderedContentControl
  {
    /// <summary>
    /// Builds the visual tree declared in the matching XAML file.
    /// </summary>
    public MadiBufferCardView()
    {
      InitializeComponent();
    }
  }
}
