namespace PRIRORA.ChannelView.Controls.Common.Resources {
    /// <summary>
    /// ChannelView
    /// </summary>
    public partial class ChannelView : System.Windows.ResourceDictionary {
        
        /// <summary>
        /// ChannelView Constructor
        /// </summary>
        public ChannelView() {
        }
    }
}
