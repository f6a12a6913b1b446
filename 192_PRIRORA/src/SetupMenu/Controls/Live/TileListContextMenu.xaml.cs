/*
 * Code-behind for a context menu whose constructor only loads its markup-defined items; no
 * handlers or state are added.
 */
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;


namespace PRIRORA.SetupMenu.Controls.Live
{
    public partial class TileListContextMenu
    {

        public TileListContextMenu()
        {
            InitializeComponent();
        }

    }
}
