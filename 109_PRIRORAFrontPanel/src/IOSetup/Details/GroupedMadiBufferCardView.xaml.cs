/*
 * Headered content control whose constructor only loads its XAML-defined content; the class adds
 * no behavior of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for GroupedMadiBufferCardView.xaml
  /// </summary>
  public partial class GroupedMadiBufferCardView : HeaderedContentControl
  {
    public GroupedMadiBufferCardView()
    {
      InitializeComponent();
    }
  }
}
