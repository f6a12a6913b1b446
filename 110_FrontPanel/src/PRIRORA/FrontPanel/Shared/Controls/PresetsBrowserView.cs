/*
 * WPF user control whose code-behind does nothing beyond building its layout from markup.
 */
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.FrontPanel.Shared.Controls {
  /// <summary>
  /// Interaction logic for PresetsBrowserView.xaml
  /// </summary>
  public partial class PresetsBrowserView : UserControl {
    public PresetsBrowserView () {
      // Builds the markup-defined content; any named element fields stay null until this runs.
      this.InitializeComponent ();
    }
  }
}
