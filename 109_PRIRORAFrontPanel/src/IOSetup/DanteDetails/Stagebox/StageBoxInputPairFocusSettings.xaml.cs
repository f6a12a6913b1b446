/*
 * A user control with one bindable ChannelSwitchesEnabled flag, which defaults to false. The
 * constructor only loads the control's XAML content, and no other logic is shown here.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails.Stagebox
{
    /// <summary>
    /// Interaction logic for StageBoxInputPairFocusSettings.xaml
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedMember.Global")]
    public partial class StageBoxInputPairFocusSettings : UserControl
    {
        public static readonly DependencyProperty ChannelSwitchesEnabledProperty =
            DependencyProperty.Register("ChannelSwitchesEnabled", typeof(bool), typeof(StageBoxInputPairFocusSettings), new PropertyMetadata(false));
        
        public StageBoxInputPairFocusSettings()
        {
            InitializeComponent();
        }

        public bool ChannelSwitchesEnabled
        {
            get { return (bool) GetValue(ChannelSwitchesEnabledProperty); }
            set { SetValue(ChannelSwitchesEnabledProperty, value); }
        }
    }
}
