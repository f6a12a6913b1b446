using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    /// <summary>
    /// Interaction logic for LocalIOIconView.xaml
    /// </summary>
    public partial class LocalIOIconView : UserControl
    {
        public LocalIOIconView()
        {
            // Loads the icon layout; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
