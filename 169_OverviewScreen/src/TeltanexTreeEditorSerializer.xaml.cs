/*
 * Exposes a channel group as a selection bank whose strips are those direct children of
 * SavedDataViewer that implement ISelectionStrip.
 */
using System.Linq;
using System.Windows.Controls;
using PRIRORA.ViewModel.Channel;

namespace OverviewScreen
{
  /// <summary>
  /// Interaction logic for OverviewChannelGroup.xaml
  /// </summary>
  public partial class OverviewChannelGroup : ISelectionBank
  {
    public OverviewChannelGroup()
    {
      InitializeComponent();
    }

    System.Collections.Generic.IEnumerable<ISelectionStrip> ISelectionBank.Strips
    {
      // Evaluated lazily on each enumeration, so it reflects the current children.
      get { return SavedDataViewer.Children.OfType<ISelectionStrip>(); }
    }
  }
}
