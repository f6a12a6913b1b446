using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.L500
{
    /// <summary>
    /// This is the User Control for the Icon/Image that represents the Internal I/O Tab
    /// of the L500.
    /// </summary>
    public partial class InternalIOIconView : UserControl
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public InternalIOIconView()
        {
            // Loads the markup layout; without this call the tab icon stays empty.
            InitializeComponent();
        }
    }
}
