using System.Windows;
using System.Windows.Threading;

namespace PRIRORA.FrontPanel.Shared.Controls {
  /// <summary>
  /// Interaction logic for SennAmbeoCertified.xaml
  /// </summary>
  public partial class SennAmbeoCertified {
    /// <summary>
    /// Builds the badge shapes from the XAML; the partial class takes its UserControl base from
    /// there.
    /// </summary>
    public SennAmbeoCertified () {
      InitializeComponent ();
    }
  }
}
