/*
 * A user control that exposes a bindable IsDeviceConfigured flag, which defaults to false. It
 * reports settings-button clicks to listeners as SettingsButtonPressed, with the control itself as
 * the sender and the original routed arguments passed along.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails.Stagebox
{
    /// <summary>
    /// Interaction logic for StageBoxInputFocusSettings.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public partial class StageBoxInputFocusSettings : UserControl
    {
        public static readonly DependencyProperty IsDeviceConfiguredProperty =
            DependencyProperty.Register("IsDeviceConfigured", typeof (bool), typeof (StageBoxInputFocusSettings),
                new PropertyMetadata(false));

        public StageBoxInputFocusSettings()
        {
            InitializeComponent();
        }

        public bool IsDeviceConfigured
        {
            get { return (bool) GetValue(IsDeviceConfiguredProperty); }
            set { SetValue(IsDeviceConfiguredProperty, value); }
        }

        public event EventHandler SettingsButtonPressed;

        private void SettingsButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var temp = SettingsButtonPressed;
            if (temp != null) temp(this, e);
        }
    }
}
