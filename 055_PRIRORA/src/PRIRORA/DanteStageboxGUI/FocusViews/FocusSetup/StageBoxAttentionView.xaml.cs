using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup
{
  /// <summary>
  /// Interaction logic for StageBoxAttentionView.xaml
  /// </summary>
  public partial class StageBoxAttentionView : Border
  {
    /// <summary>
    /// Holds no logic of its own; it only loads its XAML content.
    /// </summary>
    public StageBoxAttentionView()
    {
      InitializeComponent();
    }
  }
}
