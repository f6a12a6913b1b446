/*
 * Code-behind for a panel whose constructor only builds its markup-defined layout through
 * InitializeComponent, adding no behavior.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.Severity;


namespace PRIRORA.SetupMenu.Controls.Live
{

    public partial class LayerBankPanel
    {
        public LayerBankPanel()
        {
            InitializeComponent();
        }
    }
}
