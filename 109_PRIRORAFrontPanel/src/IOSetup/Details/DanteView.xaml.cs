using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for DanteView.xaml
  /// </summary>
  public partial class DanteView : UserControl
  {
    /// <summary>
    /// Builds the visual tree declared in the matching XAML file.
    /// </summary>
    public DanteView()
    {
      InitializeComponent();
    }
  }
}
