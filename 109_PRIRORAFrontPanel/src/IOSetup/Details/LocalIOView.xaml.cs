using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for LocalIOView.xaml
  /// </summary>
  public partial class LocalIOView : HeaderedContentControl
  {
    /// <summary>
    /// Loads the matching XAML; named elements stay null until this runs.
    /// </summary>
    public LocalIOView()
    {
      InitializeComponent();
    }
  }
}
