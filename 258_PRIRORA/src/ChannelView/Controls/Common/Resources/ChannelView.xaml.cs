namespace PRIRORA.ChannelView.Controls.Common.Resources
{    
    /// <summary>
    /// Interaction logic for ChannelView.xaml
    /// </summary>
    public partial class ChannelView : System.Windows.ResourceDictionary
    {
        /// <summary>
        /// The constructor does nothing, and there is no InitializeComponent call, so the
        /// dictionary's content comes only from what the XAML part loads.
        /// </summary>
        public ChannelView()
        {
        }
    }
}
