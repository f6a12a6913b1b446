using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for MadiOnBlacklightPortView.xaml
  /// </summary>
  public partial class MadiOnBlacklightPortView : ContentControl
  {
    /// <summary>
    /// Loads the matching XAML; named elements stay null until this runs.
    /// </summary>
    public MadiOnBlacklightPortView()
    {
      InitializeComponent();
    }
  }
}
