using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for RehearseGroupsSetup.xaml
    /// </summary>
    public partial class RehearseGroupsSetup : UserControl
    {
        /// <summary>
        /// This page has no content yet; only the default constructor runs.
        /// </summary>
        public RehearseGroupsSetup()
        {
            InitializeComponent();
 
        }


    }
}
