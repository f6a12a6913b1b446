/*
 * User control whose constructor only loads its XAML-defined content; the class itself adds no
 * behavior beyond that step.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for MadiOnBlacklightModeConflictView.xaml
  /// </summary>
  public partial class MadiOnBlacklightModeConflictView : UserControl
  {
    public MadiOnBlacklightModeConflictView()
    {
      InitializeComponent();
    }
  }
}
