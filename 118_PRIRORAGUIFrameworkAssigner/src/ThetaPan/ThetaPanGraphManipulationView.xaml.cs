/*
 * Code-behind for a DragPanel-derived view whose constructor only loads its XAML-defined content.
 */
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner.ThetaPan
{
    public partial class ThetaPanGraphManipulationView : DragPanel
    {
        public ThetaPanGraphManipulationView()
        {
            InitializeComponent();
        }
    }
}
