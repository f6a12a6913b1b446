/*
 * Code-behind for a Border-derived view that only loads its XAML content.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup {
    public partial class StageBoxNameView : Border {
        public StageBoxNameView() {
            InitializeComponent();
        }
    }
}
