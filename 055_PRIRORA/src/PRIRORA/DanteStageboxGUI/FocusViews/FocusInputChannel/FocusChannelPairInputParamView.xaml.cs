/*
 * Code-behind for a user control that exposes one bindable flag, ChannelSwitchesEnabled, which
 * defaults to false and is stored in the WPF property system.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.BaseViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusInputChannel {
    public partial class FocusChannelPairInputParamView : UserControl {
        /// <summary>
        /// Registered on this view type, so XAML bindings, styles and triggers can set the flag and
        /// be notified of changes.
        /// </summary>
        public static readonly DependencyProperty ChannelSwitchesEnabledProperty = DependencyProperty.Register(
            "ChannelSwitchesEnabled", typeof(bool), typeof(FocusChannelPairInputParamView),
            new PropertyMetadata(default(bool)));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, because WPF bindings write the
        /// dependency property directly and skip this accessor.
        /// </summary>
        public bool ChannelSwitchesEnabled {
            get => (bool) this.GetValue(ChannelSwitchesEnabledProperty);
            set => this.SetValue(ChannelSwitchesEnabledProperty, value);
        }

        public FocusChannelPairInputParamView() {
            this.InitializeComponent();
        }
    }
}
