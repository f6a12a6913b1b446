/*
 * Code-behind for a SelectionContentControl-derived view that only loads its XAML content.
 */
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusOutputChannel {
    public partial class FocusOutputChannelView : SelectionContentControl {
        public FocusOutputChannelView() {
            this.InitializeComponent();
        }
    }
}
