using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for NameView.xaml
    /// </summary>
    public partial class NameView : UserControl
    {
        /// <summary>
        /// No behaviour beyond loading the XAML layout.
        /// </summary>
        public NameView()
        {
            InitializeComponent();
        }
    }
}
