/*
 * A WPF group box view whose constructor only loads its XAML-defined content.
 */
namespace PRIRORA.SetupMenu.Controls.Live.DawControl
{
    public partial class DawControlSetupGroupBoxView : System.Windows.Controls.GroupBox
    {
        public DawControlSetupGroupBoxView() => this.InitializeComponent();
    }
}
