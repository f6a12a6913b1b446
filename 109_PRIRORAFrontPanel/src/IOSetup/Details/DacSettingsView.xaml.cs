using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for DacSettingsView.xaml
  /// </summary>
  public partial class DacSettingsView : UserControl
  {
    /// <summary>
    /// Loads the matching XAML; named elements stay null until this runs.
    /// </summary>
    public DacSettingsView()
    {
      InitializeComponent();
    }
  }
}
