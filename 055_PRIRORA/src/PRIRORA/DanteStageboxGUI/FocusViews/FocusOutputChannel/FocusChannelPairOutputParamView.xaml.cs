/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusOutputChannel {
    public partial class FocusChannelPairOutputParamView : UserControl {
        public FocusChannelPairOutputParamView() {
            this.InitializeComponent();
        }
    }
}
