/*
 * Derives from DeviceView and only loads its XAML content in the constructor, so any behavior
 * comes from the base or markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for MainRedundantPortMessageBodyView.xaml
  /// </summary>
  public partial class MainRedundantPortMessageBodyView : DeviceView
  {
    public MainRedundantPortMessageBodyView()
    {
      InitializeComponent();
    }
  }
}
