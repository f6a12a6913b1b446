using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.L500
{
    /// <summary>
    /// This is the User Control for the Icon Image that represents the Card in
    /// Digi MADI Slot Tab of L500
    /// </summary>
    public partial class MadiCardIconView : Image
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public MadiCardIconView()
        {
            // Loads the markup; its root element must be an Image, matching this class's base
            // type.
            InitializeComponent();
        }
    }
}
