using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Common
{
    /// <summary>
    /// Interaction logic for HatchingWithIcon.xaml
    /// </summary>
    public partial class HatchingWithIcon : UserControl
    {
        /// <summary>
        /// Hatched icon control defined entirely in its XAML.
        /// </summary>
        public HatchingWithIcon()
        {
            this.InitializeComponent();
        }
    }
}
