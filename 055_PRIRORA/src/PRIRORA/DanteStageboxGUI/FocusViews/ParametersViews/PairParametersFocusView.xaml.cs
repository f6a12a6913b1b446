/*
 * Code-behind for a channel-pair parameters view that loads its markup and exposes one bindable
 * flag, ChannelSwitchesEnabled.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    /// <summary>
    /// Interaction logic for PairParametersFocusView.xaml
    /// </summary>
    public partial class PairParametersFocusView : UserControl
    {
        public PairParametersFocusView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property so markup can bind to it; it reads false until a
        /// binding or caller sets it.
        /// </summary>
        public static readonly DependencyProperty ChannelSwitchesEnabledProperty = DependencyProperty.Register(
            "ChannelSwitchesEnabled", typeof (bool), typeof (PairParametersFocusView), new PropertyMetadata(false));

        public bool ChannelSwitchesEnabled
        {
            get { return (bool) GetValue(ChannelSwitchesEnabledProperty); }
            set { SetValue(ChannelSwitchesEnabledProperty, value); }
        }
    }
}
