using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for NonFittedInternalIOView.xaml
  /// </summary>
  public partial class NonFittedInternalIOView : HeaderedContentControl
  {
    /// <summary>
    /// Builds the visual tree declared in the matching XAML file.
    /// </summary>
    public NonFittedInternalIOView()
    {
      InitializeComponent();
    }
  }
}
