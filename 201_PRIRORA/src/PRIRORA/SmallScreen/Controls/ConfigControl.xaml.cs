namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for ConfigControl.xaml
    /// </summary>
    public partial class ConfigControl
    {
        /// <summary>
        /// Only builds the XAML. This control has no code of its own.
        /// </summary>
        public ConfigControl()
        {
            InitializeComponent();
        }
    }
}
