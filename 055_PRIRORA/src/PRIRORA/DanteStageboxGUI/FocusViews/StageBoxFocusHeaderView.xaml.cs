/*
 * Code-behind for a WPF user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
    public partial class StageBoxFocusHeaderView : UserControl
    {
        public StageBoxFocusHeaderView()
        {
            this.InitializeComponent();
        }
    }
}
