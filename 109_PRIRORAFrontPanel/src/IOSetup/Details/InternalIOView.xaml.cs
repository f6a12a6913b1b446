using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for InternalIOView.xaml
  /// </summary>
  public partial class InternalIOView : ContentControl
  {
    /// <summary>
    /// Builds the visual tree declared in the matching XAML file.
    /// </summary>
    public InternalIOView()
    {
      InitializeComponent();
    }
  }
}
