namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for <see cref="ParametersView"/>.
    /// </summary>
    public partial class ParametersView : UserControl
    {
        /// <summary>
        /// Dependency Property to change whether the Ctrl screen button is illuminated or not.
        /// </summary>
        public static readonly DependencyProperty ScreenCtrlStateProperty =
            DependencyProperty.Register("ScreenCtrlState", typeof(bool), typeof(ParametersView), new PropertyMetadata(false));

        /// <summary>
        /// Dependency Property to change whether the Alt screen button is illuminated or not.
        /// </summary>
        public static readonly DependencyProperty ScreenAltStateProperty =
            DependencyProperty.Register("ScreenAltState", typeof(bool), typeof(ParametersView), new PropertyMetadata(false));

        /// <summary>
        /// Dependency Property for whether or not to enable physical module adopt/relinquish buttons
        /// </summary>
        public static readonly DependencyProperty ChannelSwitchesEnabledProperty =
            DependencyProperty.Register("ChannelSwitchesEnabled", typeof(bool), typeof(ParametersView), new PropertyMetadata(false));

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametersView"/> class.
        /// </summary>
        public ParametersView()
        {
            // Loads the XAML that declares the Ctrl and Alt screen buttons and binds their lit
            // state to the properties below.
            this.InitializeComponent();
        }

        #region Screen Button Hack

        /// <summary>
        /// Handler to execute the arity of the button depression.
        /// </summary>
        /// <param name="sender">object that called the event</param>
        /// <param name="e">instance containing event data</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The pressed button's Tag must hold a Key; the Alt and Ctrl checks below compare it
            // against Key.LeftAlt and Key.LeftCtrl.
            var button = e.OriginalSource as Button;
            var modKey = (Key)button.Tag;

            // Alt and Ctrl are mutually exclusive on screen: turning one on clears the other, so
            // at most one stays lit.
            if (button.Tag.Equals(Key.LeftAlt))
            {
                this.ScreenAltState = !this.ScreenAltState;

                if (this.ScreenCtrlState && this.ScreenAltState)
                {
                    this.ScreenCtrlState = false;
                }
            }

            if (button.Tag.Equals(Key.LeftCtrl))
            {
                this.ScreenCtrlState = !this.ScreenCtrlState;

                if (this.ScreenCtrlState && this.ScreenAltState)
                {
                    this.ScreenAltState = false;
                }
            }

            // With no active presentation source there is nothing to route the key event to, so
            // the state toggles but no keystroke is sent.
            if (Keyboard.PrimaryDevice.ActiveSource != null)
            {
                // Only a PreviewKeyDown is raised for the modifier, with timestamp 0; no matching
                // key-up is sent.
                InputManager.Current.ProcessInput(new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, modKey)
                {
                    RoutedEvent = Keyboard.PreviewKeyDownEvent,
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Ctrl button is illuminated on screen or not.
        /// </summary>
        public bool ScreenCtrlState
        {
            get { return (bool)this.GetValue(ScreenCtrlStateProperty); }
            set { this.SetValue(ScreenCtrlStateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Alt button is illuminated on screen or not.
        /// </summary>
        public bool ScreenAltState
        {
            get { return (bool)this.GetValue(ScreenAltStateProperty); }
            set { this.SetValue(ScreenAltStateProperty, value); }
        }

        #endregion

        #region Channel Select

        /// <summary>
        /// Gets or sets a value indicating whether channel switch (swap) buttons are enabled.
        /// </summary>
        public bool ChannelSwitchesEnabled
        {
            get { return (bool)this.GetValue(ChannelSwitchesEnabledProperty); }
            set { this.SetValue(ChannelSwitchesEnabledProperty, value); }
        }
        #endregion
    }
}
