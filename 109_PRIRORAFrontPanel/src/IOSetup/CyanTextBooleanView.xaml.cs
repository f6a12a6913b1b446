using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for CyanTextBooleanView.xaml
    /// </summary>
    public partial class CyanTextBooleanView : UserControl
    {
        /// <summary>
        /// The code-behind only loads the XAML; the markup holds all layout and bindings.
        /// </summary>
        public CyanTextBooleanView()
        {
            InitializeComponent();
        }
    }
}
