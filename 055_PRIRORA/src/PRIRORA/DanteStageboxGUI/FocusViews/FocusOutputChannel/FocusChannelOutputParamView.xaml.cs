/*
 * Code-behind for a user control that only builds its XAML-defined content.
 */
using System.Windows.Controls;
using System.Xml.Serialization;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusOutputChannel {
    public partial class FocusChannelOutputParamView : UserControl {
        public FocusChannelOutputParamView() {
            this.InitializeComponent();
        }
    }
}
