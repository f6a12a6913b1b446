using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for FittedInternalIOView.xaml
  /// </summary>
  public partial class FittedInternalIOView : UserControl
  {
    /// <summary>
    /// Loads the matching XAML; named elements stay null until this runs.
    /// </summary>
    public FittedInternalIOView()
    {
      InitializeComponent();
    }
  }
}
