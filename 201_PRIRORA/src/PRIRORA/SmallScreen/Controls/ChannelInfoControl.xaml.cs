namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for ChannelInfoControl.xaml
    /// </summary>
    public partial class ChannelInfoControl
    {                
        /// <summary>
        /// Only builds the XAML. Nothing else is set up here.
        /// </summary>
        public ChannelInfoControl()
        {            
            InitializeComponent();
        }      
    }
}
