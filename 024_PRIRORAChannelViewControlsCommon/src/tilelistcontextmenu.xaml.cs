/*
 * Context menu button where choosing a menu item asks the BankSelectorViewModel in DataContext to
 * set its current tile to that item's integer Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.ChannelView.ViewModels.Common;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Interaction logic for TileListContextMenu.xaml
    /// </summary>
    public partial class TileListContextMenu:PriroraContextMenuButton
    {
        public TileListContextMenu()
        {
            this.InitializeComponent();
        }

        protected override void SelectValueFromMenuItem(MenuItem menuItem)
        {
            var bankSelectorViewModel = this.DataContext as BankSelectorViewModel;
            // Does nothing when DataContext isn't a BankSelectorViewModel; the Tag must hold a
            // boxed int, or the unboxing cast throws.
            bankSelectorViewModel?.BankSelectorCurrentTile.RequestSetValue((int)menuItem.Tag);
        }
    }
}
