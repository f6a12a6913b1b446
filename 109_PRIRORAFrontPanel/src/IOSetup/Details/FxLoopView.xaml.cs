using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for FxLoopView.xaml
  /// </summary>
  public partial class FxLoopView : UserControl
  {
    /// <summary>
    /// Builds the visual tree declared in the matching XAML file.
    /// </summary>
    public FxLoopView()
    {
      InitializeComponent();
    }
  }
}
