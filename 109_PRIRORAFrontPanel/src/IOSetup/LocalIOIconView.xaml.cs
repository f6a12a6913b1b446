using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// This is the User Control for the Icon Image that represents the Local I/O Tab
    /// </summary>
    public partial class LocalIOIconView : UserControl
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public LocalIOIconView()
        {
            // Loads the markup layout; without this call the control shows no icon.
            InitializeComponent();
        }
    }
}
