using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Interaction logic for NameEntryView.xaml
    /// </summary>
    public partial class NameEntryView : UserControl
    {
        /// <summary>
        /// No behaviour beyond loading the XAML layout.
        /// </summary>
        public NameEntryView()
        {
            InitializeComponent();
        }
    }
}
