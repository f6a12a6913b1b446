using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for MadiOnBlacklightCardView.xaml
  /// </summary>
  public partial class MadiOnBlacklightCardView : UserControl
  {
    /// <summary>
    /// Loads the matching XAML; named elements stay null until this runs.
    /// </summary>
    public MadiOnBlacklightCardView()
    {
      InitializeComponent();
    }
  }
}
