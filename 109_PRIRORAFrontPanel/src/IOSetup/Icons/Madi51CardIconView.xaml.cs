using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    /// <summary>
    /// Interaction logic for Madi51CardIconView.xaml
    /// </summary>
    public partial class Madi51CardIconView : Image
    {
        /// <summary>
        /// Derives from Image, so it can stand wherever an Image is expected.
        /// </summary>
        public Madi51CardIconView()
        {
            InitializeComponent();
        }
    }
}
