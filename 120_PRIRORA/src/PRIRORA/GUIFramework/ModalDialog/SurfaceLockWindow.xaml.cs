/*
 * Implements a modal lock dialog that closes only after its left, right and top key buttons are
 * all pressed within a time window. Touching the background button enters an interactive mode: its
 * glow turns red, the three keys appear, and a one-shot timer returns to the locked look if no key
 * follows. Each key press clears that key's Checked flag and turns the glow white. Once no key is
 * still checked, a Yes response carrying the display data's id is raised through ResponseCallback.
 * The three-state status field and the tracked glow colour and opacity are shared by the touch
 * handler, the key handler and both timer callbacks.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using PRIRORA.ModalDialogLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.ModalDialog
{
    /// <summary>
    ///     This is the window for the lock where you have to press specific keys on the lazer array+top
    /// </summary>
    public partial class SurfaceLockWindow : DialogWindow, IDialog
    {
        #region Variables

        /// <summary>
        /// Length in milliseconds of every glow colour and opacity animation.
        /// </summary>
        private const int AnimationTransitionInterval = 500;
        /// <summary>
        /// Delay in seconds before either reset timer fires.
        /// </summary>
        private const int PadlocksTimeout = 5;
        /// <summary>
        /// Glow opacity in the resting locked state; interactive and unlocked states use 1.0.
        /// </summary>
        private const double DefaultEffectOpacity = 0.5;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SurfaceLockWindow");

        /// <summary>
        /// Each style is looked up once in the application resources, when the type is first used.
        /// </summary>
        private static readonly Style s_smallButtonGridStyle =
            (Style) Application.Current.FindResource("SmallLockWindowButtonGridStyle");

        private static readonly Style s_smallLowerButtonLStyle =
            (Style) Application.Current.FindResource("SmallScreenLKeyButtonStyle");

        private static readonly Style s_smallLowerButtonRStyle =
            (Style) Application.Current.FindResource("SmallScreenRKeyButtonStyle");

        private static readonly Style s_smallTopButtonStyle =
            (Style) Application.Current.FindResource("SmallScreenRKeyButtonStyle");

        private static readonly Style s_largeButtonGridStyle =
            (Style) Application.Current.FindResource("MainLockWindowButtonGridStyle");

        private static readonly Style s_largeLowerButtonLStyle =
            (Style) Application.Current.FindResource("LKeyButtonStyle");

        private static readonly Style s_largeLowerButtonRStyle =
            (Style) Application.Current.FindResource("RKeyButtonStyle");

        private static readonly Style s_largeTopButtonStyle = (Style) Application.Current.FindResource("RKeyButtonStyle");

        /// <summary>
        /// The glow is red while waiting for key presses and white otherwise.
        /// </summary>
        private static readonly Color m_blockedColour = Colors.Red;
        private static readonly Color m_unblockedColour = Colors.White;

        /// <summary>
        /// Display data last given to UpdateDialog; its DataId is sent back in the unlock response.
        /// </summary>
        private DisplayData activeNames;

        /// <summary>
        ///     Track state .
        /// </summary>
        private STATUS windowCollection = STATUS.LOCKED;

        /// <summary>
        /// Last target colour and opacity given to the glow. ReplaceVector starts its next
        /// animation from these values and skips an animation whose target already matches.
        /// </summary>
        private Color generatorList;
        private double managerList;

        /// <summary>
        /// LOCKED is the resting state, INTERACTIVE_MODE follows a background touch, and UNLOCKED
        /// follows any key press.
        /// </summary>
        private enum STATUS
        {
            LOCKED = 0,
            UNLOCKED = 1,
            INTERACTIVE_MODE = 2
        }

        #endregion

        /// <summary>
        ///     Required for IDialog.
        /// </summary>
        public event EventHandler<DialogResponseDataEventArgs> ResponseCallback;


        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SurfaceLockWindow" /> class.
        /// </summary>
        public SurfaceLockWindow(DisplayData displayData, bool isSmallWindow, bool noLogoOrButtons = false)
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow;

            if (Owner != null)
            {
                // The owner is held in a local so the Closed handler removes the subscription from
                // the same window it was added to.
                var owner = Owner;
                owner.IsVisibleChanged += OwnerOnIsVisibleChanged;
                Closed += (s, e) => owner.IsVisibleChanged -= OwnerOnIsVisibleChanged;
            }

            // Stores the display data before the dialog is shown, so a response always has an id
            // to send.
            UpdateDialog(displayData);

            // Without logo or buttons, the glow effect and the key styles are never set up; only
            // the bottom panel is hidden.
            if (!noLogoOrButtons)
            {
                ReplaceResource();
                ViewControl(isSmallWindow);
            }
            else
            {
                m_bottomPanel.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Keyboard Handling

        # region Event Handlers

        private void m_screenBackgroundButton_OnClickOrTouch(object sender, RoutedEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "ScreenBgndButton: got click or touch {0}", e);

            //If the screen bg was touched, we need to show that the keys are pressed
            if (windowCollection == STATUS.LOCKED)
            {
                // The reset timer is started only on the change out of LOCKED, so repeated touches
                // in interactive mode do not add more timers.
                windowCollection = STATUS.INTERACTIVE_MODE;

                ReplaceVector(sender, m_blockedColour, 1.0);

                //After a given amount of time, show the locked state again, if no key was pressed
                var buttonResetTimer = new DispatcherTimer(
                    TimeSpan.FromSeconds(PadlocksTimeout),
                    DispatcherPriority.Normal,
                    ResetBackgroundButton,
                    Dispatcher);

                // The timer's Tick handler unsubscribes and stops it, so it fires once.
                buttonResetTimer.IsEnabled = true;
            }

            //Make the keys visible
            m_lKeyButton.Visibility = Visibility.Visible;
            m_rKeyButton.Visibility = Visibility.Visible;
            m_tKeyButton.Visibility = Visibility.Visible;
        }

        private void m_keyButton_OnClick(object sender, RoutedEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "KeyButton: got click or touch {0}", e);
            ExtractSolution(sender);
        }

        #endregion

        /// <summary>
        /// Animates the glow effect of the given element toward the target colour and opacity over
        /// 500 ms. The start values come from the tracked fields rather than from the live effect.
        /// For example, from white at 0.5, a call with red and 1.0 runs both animations, while a
        /// second identical call runs none.
        /// </summary>
        private void ReplaceVector(object nameToken, Color reasonCount, double syncObjectLength)
        {
            if (reasonCount != generatorList)
            {
                var blockedColorAnimation = new ColorAnimation(
                    generatorList, reasonCount, TimeSpan.FromMilliseconds(AnimationTransitionInterval));

                generatorList = reasonCount;
                (nameToken as UIElement).Effect.BeginAnimation(DropShadowEffect.ColorProperty,
                                                                      blockedColorAnimation);
            }

            if (syncObjectLength != managerList)
            {
                var opacityAnimation = new DoubleAnimation(
                    managerList, syncObjectLength, TimeSpan.FromMilliseconds(AnimationTransitionInterval));

                managerList = syncObjectLength;
                (nameToken as UIElement).Effect.BeginAnimation(DropShadowEffect.OpacityProperty, opacityAnimation);
            }
        }

        /// <summary>
        /// A Checked key means it has not been pressed yet. The first press, made while all three
        /// are still checked, starts a timer that re-checks all keys after 5 seconds. Pressing L, R
        /// and T within that time leaves none checked and sends the Yes response. If only L and R
        /// are pressed in time, all three are checked again.
        /// </summary>
        private void ExtractSolution(object nameToken)
        {
            //If this is the first key pressed, reset the keys again after a given amount of time
            if (m_tKeyButton.Checked && m_rKeyButton.Checked && m_lKeyButton.Checked)
            {
                var buttonResetTimer = new DispatcherTimer(
                    TimeSpan.FromSeconds(PadlocksTimeout),
                    DispatcherPriority.Normal,
                    ResetKeyButtons,
                    Dispatcher);

                buttonResetTimer.IsEnabled = true;
            }

            ((PriroraButton) nameToken).Checked = false;

            // Any key press moves out of INTERACTIVE_MODE, so a pending background timer will not
            // restore the locked look.
            windowCollection = STATUS.UNLOCKED;

            ReplaceVector(m_screenBackgroundButton, m_unblockedColour, 1.0);


            //Only close the window if all buttons are pressed in one go
            if (!m_tKeyButton.Checked && !m_rKeyButton.Checked && !m_lKeyButton.Checked)
            {
                // The response is raised once the last checked key is pressed; closing the window
                // is left to whoever handles the callback.
                CloneStub(new DialogResponseData(activeNames.DataId, ResponseType.Yes, ""));
            }
        }

        /// <summary>
        /// Timer callback that restores the resting white glow, but only if no key was pressed
        /// since the background touch.
        /// </summary>
        private void ResetBackgroundButton(object sender, EventArgs eventArgs)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SurfaceLockWindow.ResetBackgroundButton");

                // Removing the handler and stopping the timer makes each timer one-shot.
                var timer = (DispatcherTimer) sender;
                timer.Tick -= ResetBackgroundButton;
                timer.Stop();

                // Any other state means a key was pressed meanwhile, and the key reset timer owns
                // the next reset.
                if (windowCollection == STATUS.INTERACTIVE_MODE)
                {
                    windowCollection = STATUS.LOCKED;

                    ReplaceVector(m_screenBackgroundButton, m_unblockedColour, DefaultEffectOpacity);
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Timer callback that ends a press sequence: it re-checks all keys, dims the glow and
        /// returns to LOCKED.
        /// </summary>
        private void ResetKeyButtons(object sender, EventArgs eventArgs)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("SurfaceLockWindow.ResetKeyButtons");

                var timer = (DispatcherTimer) sender;
                timer.Tick -= ResetKeyButtons;
                timer.Stop();

                m_lKeyButton.Checked = true;
                m_rKeyButton.Checked = true;
                m_tKeyButton.Checked = true;

                ReplaceVector(m_screenBackgroundButton, m_unblockedColour, DefaultEffectOpacity);

                windowCollection = STATUS.LOCKED;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }


        /// <summary>
        /// Creates the background glow at white and 0.5 opacity, and sets the tracked fields to
        /// match so the first animation starts from these values.
        /// </summary>
        private void ReplaceResource()
        {
            generatorList = m_unblockedColour;
            managerList = DefaultEffectOpacity;

            var glowEffect = new DropShadowEffect
                                 {
                                     Color = generatorList,
                                     Opacity = managerList,
                                     BlurRadius = 32,
                                     ShadowDepth = 0
                                 };

            m_screenBackgroundButton.Effect = glowEffect;
        }

        /// <summary>
        /// Applies the small or large style set to the key grid and buttons; a failure is logged,
        /// and the window keeps its XAML styles.
        /// </summary>
        private void ViewControl(bool nameToken)
        {
            try
            {
                if (nameToken)
                {
                    m_buttonGrid.Style = s_smallButtonGridStyle;
                    m_lKeyButton.Style = s_smallLowerButtonLStyle;
                    m_rKeyButton.Style = s_smallLowerButtonRStyle;
                    // Both style sets give the top key the same style as the right key.
                    m_tKeyButton.Style = s_smallTopButtonStyle;
                }
                else
                {
                    m_buttonGrid.Style = s_largeButtonGridStyle;
                    m_lKeyButton.Style = s_largeLowerButtonLStyle;
                    m_rKeyButton.Style = s_largeLowerButtonRStyle;
                    m_tKeyButton.Style = s_largeTopButtonStyle;
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(
                    TraceEventType.Error, 0, "ApplyStyles: could not apply styles to control: {0}", ex);
            }
        }

        /// <summary>
        /// Only stores the data; nothing on screen is refreshed.
        /// </summary>
        public void UpdateDialog(DisplayData data)
        {
            try
            {
                activeNames = data;
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Update threw: {0}", ex);
            }
        }

        /// <summary>
        /// Blocks until the window closes and returns the ShowDialog result, or null after logging
        /// if showing throws.
        /// </summary>
        public bool? OpenDialog()
        {
            try
            {
                return ShowDialog();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ShowWindow threw: {0}", ex);
            }

            return null;
        }


        /// <summary>
        /// Closes the dialog whenever the owner window becomes hidden.
        /// </summary>
        private void OwnerOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!Owner.IsVisible)
            {
                CloseDialog();
            }
        }

        public void CloseDialog()
        {
            Close();
        }

        public bool DialogShowing => IsVisible;

        /// <summary>
        /// Raises ResponseCallback; an exception from a handler is logged and does not reach the
        /// key press handler.
        /// </summary>
        private void CloneStub(DialogResponseData nameToken)
        {
            try
            {
                ResponseCallback?.Invoke(this, new DialogResponseDataEventArgs(nameToken));
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "OnButtonResponse threw: {0}", ex);
            }
        }

        #endregion
    }
}
