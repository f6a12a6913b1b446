using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for NameEditorView.xaml
    /// </summary>
    public partial class NameEditorView : UserControl
    {
        /// <summary>
        /// No behaviour beyond loading the XAML layout.
        /// </summary>
        public NameEditorView()
        {
            InitializeComponent();
        }
    }
}
