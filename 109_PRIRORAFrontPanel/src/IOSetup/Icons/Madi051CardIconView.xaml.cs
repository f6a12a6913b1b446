using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    /// <summary>
    /// Interaction logic for Madi051CardIconView.xaml
    /// </summary>
    public partial class Madi051CardIconView : Image
    {
        public Madi051CardIconView()
        {
            // Loads the card icon, whose XAML root must be an Image.
            InitializeComponent();
        }
    }
}
