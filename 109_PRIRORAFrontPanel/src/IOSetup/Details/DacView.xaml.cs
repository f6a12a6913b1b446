using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for DacView.xaml
  /// </summary>
  public partial class DacView : UserControl
  {
    /// <summary>
    /// Loads the matching XAML; named elements stay null until this runs.
    /// </summary>
    public DacView()
    {
      InitializeComponent();
    }
  }
}
