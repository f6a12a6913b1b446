/*
 * Code-behind for a DragPanel-derived view; its constructor only loads the content defined in the
 * matching XAML through InitializeComponent.
 */
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner.ThetaPan
{
    /// <summary>
    /// Interaction logic for ThetaPan3DGraphManipulationView.xaml
    /// </summary>
    public partial class ThetaPan3DGraphManipulationView : DragPanel
    {
        public ThetaPan3DGraphManipulationView()
        {
            InitializeComponent();
        }
    }
}
