/*
 * Provides one shared on-screen keyboard window that opens for a text box after two quick taps or
 * clicks on it. It places itself beside that box or in the middle of its window, and it binds its
 * own input box to the same source so edits are validated there before they are written back. Init
 * creates the single Instance and hooks the up events of every text box of the custom type.
 * OpenKeyboard then starts tracking the target (events, adorner, layout choice, binding copy),
 * positions the window, disables the other windows and shows it. Closing always goes through
 * HideKeyboard, which re-enables the windows, stops tracking and raises KeyboardClosed;
 * AcceptInput first copies the text back to the target. Clicks never activate the window because
 * of a window-procedure hook, and closing the window only hides it, so Init must run before any
 * static member that uses Instance.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.GUIUtils;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.GUIUtils.Validation;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.VirtualKeyboard.Data;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.WpfCustomControls;
using TextBox = PRIRORA.WpfCustomControls.PriroraTextBox;

namespace PRIRORA.VirtualKeyboard
{
    public partial class KeyboardWindow : AppMenuWindow
    {
        #region Static Data Members

        /// <summary>
        /// Text box that received the previous up event. A second up on the same object within the
        /// double-click interval opens the keyboard. It is static because the up handlers are class
        /// handlers shared by every text box.
        /// </summary>
        private static object s_lastClickedObject;
        /// <summary>
        /// Stopwatch timestamp of the last up event on an editable text box, compared against the
        /// current time by WasDoubleClicked.
        /// </summary>
        private static long s_lastMouseUp;
        private static readonly GuiSeverityTraceSource s_trace;

        #endregion Static Data Members

        #region Member Data

        /// <summary>
        /// Set after the first Show; later openings only change Visibility (see ShowFirstTime).
        /// </summary>
        private bool hasBeenShown;
        private readonly TouchDragWindowPositioner touchDragPositioner;
        /// <summary>
        /// The text box being edited. EndTextBoxTracking does not clear it, so after the keyboard
        /// hides it still refers to the last target.
        /// </summary>
        private TextBox targetTextBox;
        /// <summary>
        /// Adorner drawn over the target while it is being edited; it is removed again by
        /// EndTextBoxTracking and HideKeyboard.
        /// </summary>
        private Adorner rectangleAdorner;
        private AdornerLayer myAdornerLayer;
        private KeyboardWindowViewModel keyboardWindowViewModel;
        /// <summary>
        /// Whether the current opening draws the adorner. OpenKeyboard sets it from useAdorner
        /// before tracking starts, and HideKeyboard resets it to true after closing, so retargeting
        /// through GoToPrevious or GoToNext uses the value of the current opening.
        /// </summary>
        private bool showAdorner = true;

        #endregion Member Data

        #region Constructor

        /// <summary>
        /// Private so that only Init creates the window, which is then kept in Instance.
        /// </summary>
        private KeyboardWindow()
        {
            InitializeComponent();

            // Showing the window does not activate it, so keyboard focus stays in the application
            // window that owns the text box.
            ShowActivated = false;

            touchDragPositioner = new TouchDragWindowPositioner(this);

            // The visibility handler refreshes the pane and the copy and paste buttons on show,
            // and it releases touch captures on hide.
            IsVisibleChanged += KeyboardWindow_IsVisibleChanged;

            PreviewTouchDown += OnPreviewTouchDown;
        }

        /// <summary>
        /// The trace source is created once per type, before any instance or static member is used.
        /// </summary>
        static KeyboardWindow()
        {
            s_trace = new GuiSeverityTraceSource(nameof(KeyboardWindow));
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Default input-language id that Init hands to the view model when the caller passes none.
        /// </summary>
        public static readonly NetworkFunctionId StandardKeyboardInputLanguageId =
            new NetworkFunctionId("KeyboardInputLanguage", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        public static readonly NetworkFunctionId NoKeyboardLanguageFunctionId =
            new NetworkFunctionId(AssignerLib.CommonFunctionIds.NoFunctionId);

        /// <summary>
        /// Yields the shared pane first and then the four layouts, reading each field again on
        /// every enumeration.
        /// </summary>
        private IEnumerable<KeyboardBase> Keyboards
        {
            get
            {
                yield return commonKeyboard;
                yield return alphanumericKeyboard;
                yield return numericKeyboard;
                yield return specialKeyboard;
                yield return numericOnlyKeyboard;
            }
        }

        #region CurrentLanguage DependencyProperty

        /// <summary>
        /// The default is the input language that is current when the property is registered (when
        /// the type is first used), not when the window opens. Each change is forwarded to the
        /// shared pane through CurrentLanguageChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentLanguageProperty = DependencyProperty.Register(
            nameof(CurrentLanguage),
            typeof(CultureInfo),
            typeof(KeyboardWindow),
            new PropertyMetadata(
                InputLanguageManager.Current.CurrentInputLanguage,
                CurrentLanguageChanged));

        /// <summary>
        /// The cast holds because the property is registered with KeyboardWindow as its owner type.
        /// </summary>
        private static void CurrentLanguageChanged(object source, DependencyPropertyChangedEventArgs e)
        {
            var me = (KeyboardWindow)source;

            me.commonKeyboard.OnUILanguageChanged(me.CurrentLanguage);
        }

        public CultureInfo CurrentLanguage
        {
            get
            {
                return (CultureInfo)GetValue(CurrentLanguageProperty);
            }
            set
            {
                SetValue(CurrentLanguageProperty, value);
            }
        }

        #endregion CurrentLanguage DependencyProperty

        /// <summary>
        /// Assigned only by Init; it is null before then, so ShowKeyboard, CancelAnyOpenKeyboard
        /// and the language handler require Init to have run.
        /// </summary>
        public static KeyboardWindow Instance { get; private set; }

        private TextBox Target
        {
            get
            {
                return targetTextBox;
            }

            set
            {
                targetTextBox = value;
            }
        }

        private Adorner RectangleAdorner
        {
            get { return rectangleAdorner; }
            set { rectangleAdorner = value; }
        }

        private AdornerLayer MyAdornerLayer
        {
            get
            {
                return myAdornerLayer;
            }

            set
            {
                myAdornerLayer = value;
            }
        }

        /// <summary>
        /// Converts the system double-click time from milliseconds into Stopwatch ticks,
        /// multiplying before dividing to keep precision. With a frequency of 10,000,000 and 500
        /// ms, the result is 10,000,000 * 500 / 1000 = 5,000,000 ticks.
        /// </summary>
        private static long DoubleClickTime
        {
            get { return Stopwatch.Frequency * (long)(ulong)User32.GetDoubleClickTime() / 1000; }
        }

        private static bool WasDoubleClicked
        {
            // s_lastMouseUp still holds the previous event's time here, because the up handler
            // records the new time only after this check.
            get { return (Stopwatch.GetTimestamp() - s_lastMouseUp) < DoubleClickTime; }
        }

        /// <summary>
        /// Reading the clipboard can throw COMException, for example while another process holds it
        /// open; that case is logged and the result is null.
        /// </summary>
        public static IDataObject ClipboardData
        {
            get
            {
                try
                {
                    return Clipboard.GetDataObject();
                }
                catch (COMException ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Exception getting data from clipboard: " + ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// False both when the clipboard cannot be read and when it holds no text; the result
        /// drives the paste button.
        /// </summary>
        private static bool ClipboardContainsText
        {
            get
            {
                IDataObject dataObject = ClipboardData;
                return dataObject != null && dataObject.GetDataPresent(DataFormats.Text);
            }
        }

        #region CapsLock DependencyProperty

        public static readonly DependencyProperty CapsLockStatusProperty = DependencyProperty.Register(
            nameof(CapsLockStatus),
            typeof(CapsLockState),
            typeof(KeyboardWindow),
            new UIPropertyMetadata(CapsLockState.Lowercase));

        public CapsLockState CapsLockStatus
        {
            get
            {
                return (CapsLockState)GetValue(CapsLockStatusProperty);
            }
            set
            {
                SetValue(CapsLockStatusProperty, value);
            }
        }

        #endregion CapsLock DependencyProperty

        public KeyboardWindowViewModel KeyboardWindowViewModel
        {
            get
            {
                return keyboardWindowViewModel;
            }
            set
            {
                keyboardWindowViewModel = value;
            }
        }

        #region ParagraphMode DependencyProperty

        public static readonly DependencyProperty ParagraphModeProperty = DependencyProperty.Register(
            nameof(ParagraphMode),
            typeof(bool),
            typeof(KeyboardWindow),
            new PropertyMetadata(false));

        public bool ParagraphMode
        {
            get
            {
                return (bool)GetValue(ParagraphModeProperty);
            }
            set
            {
                SetValue(ParagraphModeProperty, value);
            }
        }

        #endregion ParagraphMode DependencyProperty

        #region Panning DependencyProperty

        public static readonly DependencyProperty KeysPositionOffsetProperty = DependencyProperty.Register(
            nameof(KeysPositionOffset),
            typeof(TranslateTransform),
            typeof(KeyboardWindow),
            new PropertyMetadata(null));

        public TranslateTransform KeysPositionOffset
        {
            get
            {
                return (TranslateTransform)GetValue(KeysPositionOffsetProperty);
            }
            set
            {
                SetValue(KeysPositionOffsetProperty, value);
            }
        }

        #endregion Panning DependencyProperty

        #region IsKeyboardNumericOnly DependencyProperty

        /// <summary>
        /// True only when the target's character set is Numeric; StartTextBoxTracking sets it.
        /// </summary>
        public static readonly DependencyProperty IsKeyboardNumericOnlyProperty = DependencyProperty.Register(
            nameof(IsKeyboardNumericOnly),
            typeof(bool),
            typeof(KeyboardWindow),
            new PropertyMetadata(false));

        public bool IsKeyboardNumericOnly
        {
            get
            {
                return (bool)GetValue(IsKeyboardNumericOnlyProperty);
            }
            set
            {
                SetValue(IsKeyboardNumericOnlyProperty, value);
            }
        }

        #endregion IsKeyboardNumericOnly DependencyProperty

        #endregion Public Properties

        #region Event Handling

        #region TextBoxFocused EventHandling

        private static void TextBox_TouchUp(object sender, RoutedEventArgs e)
        {
            // Touch up is ignored unless the process is set to handle touch; mouse up always
            // reaches the shared logic.
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            TextBox_OnTouchOrMouseUp(sender, e);
        }

        private static void TextBox_MouseUp(object sender, RoutedEventArgs e)
        {
            TextBox_OnTouchOrMouseUp(sender, e);
        }

        /// <summary>
        /// Detects a double tap per text box. The first up on a box remembers it, and a second up
        /// on the same box within the interval opens the keyboard. For example, with a 500 ms
        /// interval, up on A at 0 ms stores A and up on A at 200 ms opens the keyboard. An up on
        /// box B in between replaces A, so the next up on A counts as a first tap again.
        /// </summary>
        private static void TextBox_OnTouchOrMouseUp(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            // Special case for 'search box'. 
            if (Behaviours.GetIsKeyboardWindowText(textBox))
                return;

            // Read-only boxes never open the keyboard and do not update the double-tap state.
            if (!textBox.Editable)
                return;

            // A match on the sender alone is not enough, since the box may have been clicked long
            // ago; WasDoubleClicked decides.
            if (sender == s_lastClickedObject)
            {
                if (WasDoubleClicked)
                {
                    string title = Context.GetKeyboardTitle(textBox);

                    // Show the keyboard attached to the text box that was double clicked.
                    ShowKeyboard(textBox,
                        title: title, 
                        useAdorner: true);
                }
            }
            else
            {
                s_lastClickedObject = sender;
            }

            // Make sure that the text is not selected.  We should not do this, but
            // WPF doesn't play nice here.
            textBox.Select(0, 0);

            // Recorded after the check, so the next up event is compared against this one.
            s_lastMouseUp = Stopwatch.GetTimestamp();
        }

        #endregion TextBoxFocused EventHandling

        private static void KeyboardWindowViewModel_InputLanguageChanged(object sender, TextValueEventArgs e)
        {
            // new CultureInfo throws CultureNotFoundException if the view model's text is not a
            // valid culture name.
            Instance.CurrentLanguage = new CultureInfo(e.TxtValue);
        }

        private void KeyboardWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On show: take activation, refresh the pane from the target, and re-evaluate whether
            // copy and paste are allowed.
            if (IsVisible)
            {
                Activate();
                commonKeyboard.UpdateTextbox();
                RefreshCopyEnabled();
                RefreshPasteEnabled();
            }
            else if (AreAnyTouchesCaptured)
            {
                ReleaseAllTouchCaptures();
            }

            // Tells the current target whether its keyboard is showing, both when the window is
            // shown and when it is hidden.
            if (Target != null)
            {
                Behaviours.SetKeyboardVisible(Target, IsVisible);
            }
        }

        /// <summary>
        /// While visible, a touch that goes down on a PriroraButton is captured, unless the device
        /// is already over this window. Any other touch action releases that device's capture. When
        /// hidden, all captures are released.
        /// </summary>
        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            // Points are taken relative to this window; only their actions and devices are used
            // below.
            TouchPointCollection touchPoints = e.GetTouchPoints(this);

            if (IsVisible)
            {
                // Look for touch start events.
                foreach (TouchPoint tp in touchPoints)
                {
                    if (tp.Action == TouchAction.Down)
                    {
                        // When no touches are over the window, any touch that goes down on a
                        // button is captured directly.
                        if (TouchesOver != null)
                        {
                            bool bHandled = false;
                            foreach (TouchDevice device in TouchesOver)
                            {
                                if (device.Id == tp.TouchDevice.Id)
                                {
                                    bHandled = true;
                                    break;
                                }
                            }
                            if (!bHandled)
                            {
                                // The touch is captured here.  When a button is clicked, the focus
                                // bounces back to the text box window, so the capture has to be
                                // released again when the touch ends.
                                if (tp.TouchDevice.Target is PriroraButton)
                                    CaptureTouch(tp.TouchDevice);
                            }
                        }
                        else if (tp.TouchDevice.Target is PriroraButton)
                            CaptureTouch(tp.TouchDevice);
                    }
                    else
                    {
                        // Release the touch capture.  From now on, we can handle 
                        // anything with focus.
                        ReleaseTouchCapture(tp.TouchDevice);
                    }
                }
            }
            else if (AreAnyTouchesCaptured)
            {
                ReleaseAllTouchCaptures();
            }
        }

        /// <summary>
        /// The numeric-only layout's sign and clear actions are applied to the value held by the
        /// shared pane.
        /// </summary>
        private void NumericOnlyKeyboard_TogglePlusMinus(object sender, RoutedEventArgs e)
        {
            commonKeyboard.ToggleValuePositive();
        }

        private void NumericOnlyKeyboard_ClearInput(object sender, RoutedEventArgs e)
        {
            commonKeyboard.ClearInputValue();
        }

        /// <summary>
        /// Cycles alphanumeric, then numeric, then special, then back to alphanumeric. When none of
        /// the three is visible (the numeric-only layout is shown), nothing changes.
        /// </summary>
        private void CommonKeyboard_SwitchKeyboard(object sender, RoutedEventArgs e)
        {
            if (alphanumericKeyboard.IsVisible)
            {
                alphanumericKeyboard.Visibility = Visibility.Hidden;
                numericKeyboard.Visibility = Visibility.Visible;
                specialKeyboard.Visibility = Visibility.Hidden;
            }
            else
            if (numericKeyboard.IsVisible)
            {
                alphanumericKeyboard.Visibility = Visibility.Hidden;
                numericKeyboard.Visibility = Visibility.Hidden;
                specialKeyboard.Visibility = Visibility.Visible;
            }
            else if (specialKeyboard.IsVisible)
            {
                alphanumericKeyboard.Visibility = Visibility.Visible;
                numericKeyboard.Visibility = Visibility.Hidden;
                specialKeyboard.Visibility = Visibility.Hidden;
            }
        }

        private void CommonKeyboard_CloseRequested(object sender, RoutedEventArgs e)
        {
            // Closing from the pane counts as not applying changes to the target.
            HideKeyboard(false);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // In design mode the window is allowed to close normally.
            if (ProcessUtil.IsInDesignMode)
                return;

            HideKeyboard(false);
            // At run time, closing is cancelled and the window is only hidden, so the single
            // Instance stays usable.
            e.Cancel = true;
        }

        private void Target_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the pane in step when the target's text changes while it is being tracked.
            commonKeyboard.UpdateFromControl(Target);
        }

        private void Target_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            if (textBox == null)
                return;

            // The keyboard closes only for boxes marked to hide it when they become invisible, for
            // example when their page is switched away.
            if (!textBox.IsVisible && Behaviours.GetHideKeyboardWhenNotVisible(textBox))
            {
                HideKeyboard(false);
            }
        }

        #region KeyboardClosed EventHandling

        /// <summary>Occurs when the keyboard pane is closed.</summary>
        /// <remarks>
        /// The <see cref="CommonKeyboard"/> closed event is raised when the keyboard is closed in the 
        /// normal manner, i.e. by the OK, Cancel or Back buttons.
        /// 
        /// This event is also raised if the user changes the focus away from the selected text box while
        /// the keyboard is open, i.e. the keyboard is closed. In this instance the caller may not want to
        /// apply the changes made to the keyboard to the selected text box.
        /// </remarks>
        public event EventHandler KeyboardClosed;

        /// <summary>
        /// Raises the <see cref="KeyboardClosed"/> event.
        /// </summary>
        protected virtual void OnKeyboardClosed(bool changesAppliedtoTarget)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, $"OnKeyboardClosed called [changes applied={changesAppliedtoTarget}]");
            // Handlers receive the applied flag inside BoolValueEventArgs and must cast the
            // EventArgs to read it.
            KeyboardClosed?.Invoke(this, BoolValueEventArgs.GetBoolValueEventArgs(changesAppliedtoTarget));
        }

        #endregion KeyboardClosed EventHandling

        private void Keyboard_OnInputAccepted(object sender, RoutedEventArgs e)
        {
            AcceptInput();
        }

        private void Grid_Error(object sender, ValidationErrorEventArgs e)
        {
            // Runs when a validation error is added to or removed from the grid. The enter button
            // (urlEnabled) of all four layouts is enabled when the pane's text box has no error,
            // or when that box allows OK while invalid. This check reads AllowOkIfInvalid from the
            // pane's box, whereas SetTargetTextBoxText reads it from the target.
            bool isButtonEnabled = !Validation.GetHasError(commonKeyboard.KeyboardTextBox) || Behaviours.GetAllowOkIfInvalid(commonKeyboard.KeyboardTextBox);
            specialKeyboard.urlEnabled.IsEnabled = isButtonEnabled;
            numericKeyboard.urlEnabled.IsEnabled = isButtonEnabled;
            alphanumericKeyboard.urlEnabled.IsEnabled = isButtonEnabled;
            numericOnlyKeyboard.urlEnabled.IsEnabled = isButtonEnabled;
        }

        #region Touch Drag Handlers
        private void DragHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse dragging uses Window.DragMove, which must be called while the left button is
            // down; touch dragging goes through the positioner instead.
            DragMove();
        }

        private void DragHandle_TouchDown(object sender, TouchEventArgs e)
        {
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            // BeginDrag, UpdateDrag and EndDrag are called in that order for one touch on the drag
            // handle.
            touchDragPositioner.BeginDrag(e, sender as System.Windows.IInputElement);
        }

        private void DragHandle_TouchMove(object sender, TouchEventArgs e)
        {
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            touchDragPositioner.UpdateDrag(e, sender as System.Windows.IInputElement);
        }

        private void DragHandle_TouchUp(object sender, TouchEventArgs e)
        {
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            touchDragPositioner.EndDrag(e);
        }
        #endregion Touch Drag Handlers

        private void OnPreviewTouchDown(object sender, TouchEventArgs touchEventArgs)
        {
            // Touch activates the window explicitly, because ShowActivated is false and mouse
            // activation is suppressed by WndProc.
            Activate();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The HWND exists only from OnSourceInitialized on, so the hook cannot be added
            // earlier, for example in the constructor.
            PresentationSource windowSource = PresentationSource.FromVisual(this);
            var source = (HwndSource)windowSource;
            source.AddHook(WndProc);
        }

        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int MA_NOACTIVATE = 0x0003;

        /// <summary>
        /// Answers WM_MOUSEACTIVATE with MA_NOACTIVATE, so clicking a key does not activate this
        /// window or take focus from the edited application. Every other message is left unhandled.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_MOUSEACTIVATE)
            {
                handled = true;
                return (IntPtr)MA_NOACTIVATE;
            }
            handled = false;
            return IntPtr.Zero;
        }

        #endregion Event Handling

        #region Functions
        /// <summary>
        /// Must run once on the UI thread before the keyboard is used. A second call replaces
        /// Instance and registers the class handlers again. The handlers are registered for the
        /// custom TextBox type, so every instance of it in the application gets the double-tap
        /// behaviour.
        /// </summary>
        public static void Init(NetworkFunctionId keyboardInputLanguageId = null)
        {
            Instance = new KeyboardWindow();

            // Register the TextBox focus event handler and use 
            // it to 'pop up' the Keyboard.
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.TouchUpEvent, new RoutedEventHandler(TextBox_TouchUp));
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.MouseUpEvent, new RoutedEventHandler(TextBox_MouseUp));

            var inputLanguageFunctionId = keyboardInputLanguageId ?? StandardKeyboardInputLanguageId;
            Instance.KeyboardWindowViewModel = new KeyboardWindowViewModel(inputLanguageFunctionId);
            // Language changes from the view model reach the window through the static handler,
            // which sets Instance.CurrentLanguage.
            Instance.KeyboardWindowViewModel.KeyboardInputLanguageCulture.StringDisplayChanged += KeyboardWindowViewModel_InputLanguageChanged;

            // Disable press and held on the window, other wise keys will
            // stick down for the RightButtonDown, while theyre being held.
            Stylus.SetIsPressAndHoldEnabled(Instance, false);
        }

        /// <summary>
        /// Static entry point. Nothing happens if the box is null, not hit-test visible, not in a
        /// presentation source, or if the keyboard is already visible.
        /// </summary>
        public static void ShowKeyboard(TextBox textBox,                        
                                        string defaultText = null,
                                        VirtualKeyboardPositioningMode positionMode = VirtualKeyboardPositioningMode.AttachToControl,
                                        string title = null,
                                        bool useAdorner = false)
        {
            Instance.OpenKeyboard(textBox, defaultText, 
                positionMode, title, useAdorner);
        }

        public static void CancelAnyOpenKeyboard()
        {
            // Only acts while the keyboard is visible, and it asks the pane to raise its close
            // request instead of hiding the window directly.
            if (Instance.IsVisible)
            {
                Instance.commonKeyboard.RaiseCloseRequestedEvent();
            }
        }

        protected override void OnParentAppSelectedForView(bool selectionState)
        {
            // User clicked off the keyboard to some other spot in the parent process.
            //  Close the keyboard - check for null console App check and selection state
            //  as windows are created asynchronously when this may fire off requests to close non-initialized windows.
            if (!selectionState && IsVisible && ProcessUtil.IsOnAConsole)
            {
                HideKeyboard(false);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RefreshCopyEnabled()
        {
            //Handle clipboard cut and copy functionality.
            var refreshCopyEnabled = CommonKeyboard.RefreshCopyEnabledCallback;
            // With no registered callback, the copy state is not refreshed.
            if (refreshCopyEnabled == null)
                return;
            bool canCopy;
            var textBox = Target;
            // Copying from password boxes is disallowed.
            if (textBox != null)
            {
                canCopy = !Behaviours.GetPasswordMode(textBox);
                refreshCopyEnabled(canCopy);
            }
        }

        private void RefreshPasteEnabled()
        {
            // Handle clipboard paste functionality.
            var refreshPasteEnabled = CommonKeyboard.RefreshPasteEnabledCallback;
            if (refreshPasteEnabled != null)
            {
                // Paste is enabled exactly when the clipboard can be read and holds text.
                refreshPasteEnabled(ClipboardContainsText);
            }
        }

        internal System.Windows.Controls.Control GetInputControl()
        {
            // Password-mode targets are typed into the pane's PasswordBox; every other case,
            // including no target, uses the plain text box.
            return Target != null && Behaviours.GetPasswordMode(Target) ? commonKeyboard.PasswordBox : commonKeyboard.KeyboardTextBox;
        }

        internal TextBox GetTarget()
        {
            return Target;
        }

        #region IsActiveTarget
        /// <summary>
        /// Returns true if the given text box is the keyboard input target.
        /// </summary>
        public bool IsActiveTarget(TextBox textBox)
        {
            return textBox == Target;
        }
        #endregion IsActiveTarget

        internal KeyboardButtonBase GetVisibleEnterButton()
        {
            // Checks the layouts in a fixed order and returns the enter button of the first
            // visible one, or null when none is visible.
            if (alphanumericKeyboard.IsVisible)
                return alphanumericKeyboard.urlEnabled;
            if (numericKeyboard.IsVisible)
                return numericKeyboard.urlEnabled;
            if (specialKeyboard.IsVisible)
                return specialKeyboard.urlEnabled;
            if (numericOnlyKeyboard.IsVisible)
                return numericOnlyKeyboard.urlEnabled;
            return null;
        }

        #region Directed Input

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId="System.Action`1[System.String]",
        Justification = "Not for localization.")]
        public void ProcessDirectTextInput(string text)
        {
            // Null text is ignored.
            if (text == null)
                return;

            if ((Application.Current != null) && (Application.Current.Dispatcher != null))
            {
                // Posts the text to the application dispatcher at Send priority, so the key is
                // pressed on the UI thread whichever thread calls this. Nothing happens if there
                // is no application or dispatcher.
                Application.Current.Dispatcher.BeginInvoke(new Action<object>(SendDirectTextInput), DispatcherPriority.Send, text);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void SendDirectTextInput(object param)
        {
            // Digits each press one fixed button of the numeric layout and "#" presses one of the
            // special layout, each through SendKey as if tapped. Any other string, including a
            // non-string parameter, is ignored.
            string value = param as String;

            switch (value)
            {
                case "1":
                    numericKeyboard.categoryCollection.SendKey();
                    break;
                case "2":
                    numericKeyboard.namesList.SendKey();
                    break;
                case "3":
                    numericKeyboard.parentVariable.SendKey();
                    break;
                case "4":
                    numericKeyboard.keywordsAvailable.SendKey();
                    break;
                case "5":
                    numericKeyboard.childTimer.SendKey();
                    break;
                case "6":
                    numericKeyboard.rootQuery.SendKey();
                    break;
                case "7":
                    numericKeyboard.sessionCache.SendKey();
                    break;
                case "8":
                    numericKeyboard.currentColor.SendKey();
                    break;
                case "9":
                    numericKeyboard.syncObjectAvailable.SendKey();
                    break;
                case "0":
                    numericKeyboard.valuesSet.SendKey();
                    break;
                case "#":
                    specialKeyboard.categoryCount.SendKey();
                    break;
                case "Enter":
                    // Enter presses the visible layout's enter button and accepts the input, but
                    // only when that button exists and is enabled. For example, when Grid_Error
                    // has disabled the buttons because the text is invalid, Enter does nothing.
                    KeyboardButtonBase button;

                    button = GetVisibleEnterButton();

                    if((button!=null) && button.IsEnabled)
                    {
                        button.SendKey();
                        AcceptInput();
                    }                      
                    break;
            }
        }

        #endregion Directed Input

        #region Search Utils

        public bool HasValidPrevNextControl()
        {
            // True when Context finds a control with previous and next navigation for the current
            // target.
            return Context.GetControlThatHasPrevNext(Target) != null;
        }

        public void GoToPrevious()
        {
            // Moves to the previous control and retargets the open keyboard to its editable text
            // box. The window stays shown at its current position.
            IHasPrevNext prevNextControl = Context.GetControlThatHasPrevNext(Target);
            if (prevNextControl == null)
                return;
            IHasPrevNext foundControl = prevNextControl.GoToPrevious();
            if (foundControl == null)
                return;
            TextBox textBox = foundControl.EditableTextBox;
            if (textBox != null)
                StartTextBoxTracking(textBox, null);
        }

        public void GoToNext()
        {
            IHasPrevNext prevNextControl = Context.GetControlThatHasPrevNext(Target);
            if (prevNextControl == null)
                return;
            // Same as GoToPrevious but forward; the keyboard stays unchanged if there is no
            // control or no editable box.
            IHasPrevNext foundControl = prevNextControl.GoToNext();
            if (foundControl == null)
                return;
            TextBox textBox = foundControl.EditableTextBox;
            if (textBox != null)
                StartTextBoxTracking(textBox, null);
        }

        #endregion Search Utils

        internal void SetTargetRealValueMode(RealValueLinkingMode mode)
        {
            Behaviours.SetRealValueMode(Target, mode);
        }

        #region Private Functions

        [SuppressMessage("Microsoft.ArchitectureRules", "AR0000::DebugAssertMustProvideMessageText", Justification="There's too many to write messages for. Just completely assert everything.")]
        private void AcceptInput()
        {
            SetTargetTextBoxText();

            HideKeyboard(true);
        }

        /// <summary>
        /// Steps run in this order: re-enable other windows; hide (the visibility handler marks the
        /// target's keyboard as not visible); stop tracking; remove the adorner; reset showAdorner;
        /// raise KeyboardClosed last, so handlers see the keyboard already hidden.
        /// </summary>
        private void HideKeyboard(bool changesAppliedtoTarget = false)
        {
            EnableAllOtherWindows(true);
            Visibility = Visibility.Hidden;

            EndTextBoxTracking();

            if (showAdorner)
            {
                if (MyAdornerLayer != null)
                    MyAdornerLayer.Remove(RectangleAdorner);
            }
            showAdorner = true;
            OnKeyboardClosed(changesAppliedtoTarget);
        }

        private void EnableAllOtherWindows(bool isIt)
        {
            // Hit testing is turned off on the other visible windows while the keyboard is open,
            // so they do not react to input; HideKeyboard passes true to turn it back on.
            foreach (AppMenuWindow window in AllOtherVisibleWindows())
                window.IsHitTestVisible = isIt;
        }

        /// <summary>
        /// Copies the pane's text into the target. If the target allows OK while invalid, each
        /// fixable rule on the pane's binding rewrites the text in order, so rules A then B give
        /// B(A(text)). Afterwards, PreviewTextInput is raised on the target with the pane's text as
        /// it is now, so listeners on the target see the entry as typed input.
        /// </summary>
        internal void SetTargetTextBoxText()
        {
            Debug.Assert(Target != null);

            TextBox textBox = commonKeyboard.KeyboardTextBox;

            string updatedOriginalText = textBox.Text;

            // Fixable rules apply only when the target allows accepting invalid text; otherwise
            // the pane's text is copied unchanged.
            if (Behaviours.GetAllowOkIfInvalid(Target))
            {
                BindingExpression bindExpr = textBox.GetBindingExpression(TextBox.TextProperty);
                if (bindExpr != null &&
                    bindExpr.ParentBinding.ValidationRules != null)
                {
                    foreach (IFixableValidationRule fixableRule in bindExpr.ParentBinding.ValidationRules.OfType<IFixableValidationRule>())
                    {
                        updatedOriginalText = fixableRule.FixText(updatedOriginalText);
                    }
                }
            }

            Target.Text = updatedOriginalText;

            TextCompositionEventArgs textComposition = new TextCompositionEventArgs(InputManager.Current.PrimaryKeyboardDevice,
                                                                                    new TextComposition(InputManager.Current, Target, textBox.Text))
            {
                RoutedEvent = TextCompositionManager.PreviewTextInputEvent
            };
            Target.RaiseEvent(textComposition);
        }

        private void UpdateParagraphMode()
        {
            // Work out paragraph mode setting based on keyboard window text.
            ParagraphMode = Target != null && Behaviours.GetParagraphDisplay(Target);
        }

        private void EnsureOwner()
        {
            // The main window becomes the owner, so the keyboard stays above it. GetDisplayPos
            // also uses the owner's position for clamping.
            if (Owner == null)
            {
                Owner = Application.Current.MainWindow;
            }
        }

        private void ShowFirstTime()
        {
            // The window is only shown once; after that only its visibility changes.
            if (hasBeenShown == false)
            {
                EnsureOwner();
                Show();

                hasBeenShown = true;
            }
        }

        /// <summary>
        /// Opens the keyboard for a box. The early return when the keyboard is already visible
        /// means a tap on another box does not retarget an open keyboard. With AttachToControl, the
        /// window is placed next to the box, falling back to the centre of the main window if no
        /// position can be found; with Center, it is centred on the box's window.
        /// </summary>
        private void OpenKeyboard(TextBox textBox,                            
                                  string defaultText = null,
                                  VirtualKeyboardPositioningMode positionMode = VirtualKeyboardPositioningMode.AttachToControl,
                                  string title = null,
                                  bool useAdorner = false)
        {
            if ((textBox == null) || (textBox.IsHitTestVisible == false))
                return;

            PresentationSource source = PresentationSource.FromVisual(textBox);

            if (source == null)
                return;

            // Don't show the keyboard if it is already visible.
            if (IsVisible)
                return;

            // Must be set before StartTextBoxTracking, which reads it to decide whether to add the
            // adorner.
            showAdorner = useAdorner;

            StartTextBoxTracking(textBox, defaultText);

            commonKeyboard.UpdateKeyboardTitle(title);

            // Must come before positioning, because GetDisplayPos clamps the position to the
            // owner's top-left corner.
            EnsureOwner();

            Point displayPos = new Point();

            switch (positionMode)
            {
                case VirtualKeyboardPositioningMode.AttachToControl:
                    // Uses the grid's declared Width and Height as the keyboard size for the fit
                    // checks.
                    Point? absolutePosition = GetDisplayPos(textBox, source, keyboardGrid.Width, keyboardGrid.Height);
                    displayPos = absolutePosition ?? GetLeftCenter();
                    break;
                case VirtualKeyboardPositioningMode.Center:
                    displayPos = GetLeftCenter(textBox);
                    break;
            }

            Left = displayPos.X;
            Top = displayPos.Y;

            // Disable all the other windows while the keyboard is open.
            EnableAllOtherWindows(false);

            // Make the keyboard visible and give it focus.
            ShowKeyboard();
        }

        private void ShowKeyboard()
        {
            // The first call shows the window; later calls only set Visibility, which fires
            // IsVisibleChanged.
            ShowFirstTime();

            if (Visibility != Visibility.Visible)
            {
                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Detaches from the current target: its events no longer reach the pane, the adorner is
        /// removed, and EditInProgress is cleared so background updates can change its text again.
        /// </summary>
        private void EndTextBoxTracking()
        {
            if (Target != null)
            {
                Target.IsVisibleChanged -= Target_IsVisibleChanged;
                Target.TextChanged -= Target_TextChanged;
                
                if (showAdorner)
                {
                    if (MyAdornerLayer != null)
                        MyAdornerLayer.Remove(RectangleAdorner);
                }

                Target.EditInProgress = false;
            }
        }

        /// <summary>
        /// Retargets the pane. It ends the old tracking, takes the new box, marks it as being
        /// edited, adds the adorner, chooses the layout, hooks events, and copies the binding onto
        /// the pane's text box. If the binding cannot be built or is not active, the method stops
        /// before password setup, paragraph mode, context and the numeric view, so those keep the
        /// previous target's settings.
        /// </summary>
        private void StartTextBoxTracking(TextBox targetBox, string defaultText = null)
        {
            EndTextBoxTracking();

            Target = targetBox;

            // Prevent the background from changing the text in the box.
            Target.EditInProgress = true;

            // The adorner layer is null when the box has no decorator above it; then no adorner is
            // drawn, even if showAdorner is set.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(Target);
            if (showAdorner)
            {
                if (adornerLayer != null)
                {
                    MyAdornerLayer = adornerLayer;
                    // A new adorner is created for each target; the previous one was removed by
                    // EndTextBoxTracking.
                    RectangleAdorner = new global::VirtualKeyboard.AnimAdorner(Target);
                    MyAdornerLayer.Add(RectangleAdorner);
                }
            }

            SetupKeyboardVisibility(Behaviours.GetCharacterSet(targetBox));

            IsKeyboardNumericOnly = Behaviours.GetCharacterSet(targetBox) == CharacterSet.Numeric;

            // Make sure the keyboard window gets closed when the text box visiblity changes.
            Target.IsVisibleChanged += Target_IsVisibleChanged;

            // Monitor textbox changes to indicate we have items in the undo stack
            Target.TextChanged += Target_TextChanged;

            // Make the binding of the text box to the Keyboard window.
            Binding keyboardTextBoxBind = GetKeyboardBinding();
            if (keyboardTextBoxBind == null)
                return;
            // Replaces the pane text box's binding with one built from the target's converter and
            // rules, so the pane validates the value as the target would.
            BindingStatus status = commonKeyboard.KeyboardTextBox.SetBinding(TextBox.TextProperty, keyboardTextBoxBind).Status;

            if (status != BindingStatus.Active)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "SetBinding Failed for keyboard textbox. Error = {0}", status);
                return;
            }
            // Setup selection.
            commonKeyboard.OnPasswordVisibilityIconClicked(Behaviours.GetPasswordMode(targetBox), targetBox.Text);
          
            UpdateParagraphMode();
            
            // The pane receives the target, its behaviour from Context, and the default text,
            // which is null when retargeting through GoToPrevious or GoToNext.
            commonKeyboard.SetKeyboardContext(targetBox, Context.GetBehaviour(targetBox), defaultText);
            numericOnlyKeyboard.BuildView(Behaviours.GetRealValueMode(targetBox));
        }

        /// <summary>
        /// Builds the pane's binding. RelativeSource and Path come from the pane text box's current
        /// binding; the converter, parameter and rules come from the target's binding, followed by
        /// the target's additional rules. Because a new Binding is built each time, rules from the
        /// previous target are not carried over. The result is null only when the pane text box has
        /// no binding.
        /// </summary>
        private Binding GetKeyboardBinding()
        {
            // Ran into a problem with numeric fields as the got defined 
            // in the back end as strings and needed to be 
            // converted into a typed value. So I need to monitor the
            // base text box for the binding and apply it to this one.
            BindingExpression bindingTargetBase = commonKeyboard.KeyboardTextBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingTargetBase == null)
            {
                return null;
            }
            Binding result = new Binding
                                              {
                                                  RelativeSource = bindingTargetBase.ParentBinding.RelativeSource,
                                                  Path = bindingTargetBase.ParentBinding.Path,
                                                  ValidatesOnDataErrors = true,
                                                  ValidatesOnExceptions = true,
                                                  NotifyOnValidationError = true
                                              };
            BindingExpression bindingBase = Target.GetBindingExpression(TextBox.TextProperty);
            if (bindingBase != null)
            {
                result.Converter = bindingBase.ParentBinding.Converter;
                result.ConverterParameter = bindingBase.ParentBinding.ConverterParameter;
                
                // Add in the other vlidation rules.
                foreach (ValidationRule rule in bindingBase.ParentBinding.ValidationRules)
                {
                    result.ValidationRules.Add(rule);
                }
            }

            // Add in extra validation rules.
            foreach (ValidationRule rule in Target.GetAllAdditionalValidationRules())
            {
                result.ValidationRules.Add(rule);
            }
            return result;
        }

        /// <summary>
        /// Common fields open on the numeric layout and Numeric fields on the number-only layout.
        /// Every other character set opens on the alphanumeric layout.
        /// </summary>
        private void SetupKeyboardVisibility(CharacterSet inputMode)
        {
            // Any character set other than Common or Numeric falls through to the alphanumeric
            // layout.
            switch (inputMode)
            {
                case CharacterSet.Common:
                    alphanumericKeyboard.Visibility = Visibility.Hidden;
                    numericKeyboard.Visibility = Visibility.Visible;
                    specialKeyboard.Visibility = Visibility.Hidden;
                    numericOnlyKeyboard.Visibility = Visibility.Hidden;
                    break;
                case CharacterSet.Numeric:
                    alphanumericKeyboard.Visibility = Visibility.Hidden;
                    numericKeyboard.Visibility = Visibility.Hidden;
                    specialKeyboard.Visibility = Visibility.Hidden;
                    numericOnlyKeyboard.Visibility = Visibility.Visible;
                    break;
                case CharacterSet.Alphanumeric:
                default:
                    alphanumericKeyboard.Visibility = Visibility.Visible;
                    numericKeyboard.Visibility = Visibility.Hidden;
                    specialKeyboard.Visibility = Visibility.Hidden;
                    numericOnlyKeyboard.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Centres the keyboard on a window: the main window when the option is set, when there is
        /// no target, or when the target has no window; otherwise the target's window. For example,
        /// with an owner Left of 100, owner width 1920 and keyboard width 800, X = 960 - 400 + 100
        /// = 660.
        /// </summary>
        private Point GetLeftCenter(TextBox target = null)
        {
            Window ownerWindow;

            // Always show the touch keyboard on the main screen if requested to do so.
            if (Options.Options.AlwaysShowKeyboardOnMainScreen)
            {
                ownerWindow = Application.Current.MainWindow;
            }
            else
            {
                Window wnd = (target == null) ? Application.Current.MainWindow : Window.GetWindow(target);
                if (wnd == null)
                {
                    wnd = Application.Current.MainWindow;
                }
                ownerWindow = wnd;
            }
            double ownerWdt = ownerWindow.ActualWidth;
            double ownerHgt = ownerWindow.ActualHeight;
            double ownLeft = ownerWindow.Left;
            double ownTop = ownerWindow.Top;
            return new Point(((ownerWdt / 2) - (ActualWidth / 2) + ownLeft),
                                ((ownerHgt / 2) - (ActualHeight / 2) + ownTop));
        }

        /// <summary>
        /// Places the keyboard below the target's bottom-left corner, 2 units down. If it would
        /// pass the bottom of the containing area, it goes above the target's top edge with a
        /// 4-unit gap instead. If it would pass the area's right edge, it is shifted left. Finally
        /// it is clamped to the owner's top-left corner. Null is returned when the source is
        /// unusable or neither the target nor its alternate location has bounds.
        /// </summary>
        private Point? GetDisplayPos(Visual target, PresentationSource source, double keyboardWidth, double keyboardHeight)
        {
            Visual visual = target;
            var child = target as DependencyObject;

            if (source == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, "GetDisplayPos: null PresentationSource. Target was disposed?");
                return null;
            }

            if (source.CompositionTarget == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, "GetDisplayPos: invalid target PresentationSource.CompositionTarget.");
                return null;
            }

            //get the chain of visual ancestors of the "target" control 
            var ancList = new Stack<DependencyObject>(20);
            DependencyObject parent;
            do
            {
                parent = VisualTreeHelper.GetParent(child);
                child = parent;
                if (parent != null)
                    ancList.Push(parent);
            } while (parent != null);

            //go from the root to the target, getting the first visual with non-NaN width and height
            do
            {
                parent = ancList.Pop();
                if (parent is Visual)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "GetDisplayPos() - Parent " + ((Visual)parent).DependencyObjectType.Name);
                    Rect rect = VisualTreeHelper.GetDescendantBounds((Visual)parent);
                    if (!(double.IsInfinity(rect.Width) || double.IsInfinity(rect.Height)))
                    {
                        visual = (Visual)parent; //set only if rect not NaN
                        parent = null;
                    }
                }
            } while (parent != null);

            // Device scale factors, for example 1.5 at 144 DPI; pixel values are divided by them
            // below.
            Matrix deviceTransform = source.CompositionTarget.TransformToDevice;
            double transformationX = deviceTransform.M11;
            double transformationY = deviceTransform.M22;

            Rect controlBounds = VisualTreeHelper.GetDescendantBounds(target);
            // Empty bounds (for example a box with nothing rendered) make the method use the box's
            // alternate display location, or return null if there is none.
            if (controlBounds.IsEmpty)
            {
                // Maybe there's an alternate target.
                Visual alternateTarget = Behaviours.GetAlternateDisplayLocation(target) as Visual;
                if (alternateTarget != null)
                {
                    controlBounds = VisualTreeHelper.GetDescendantBounds(alternateTarget);
                    if (controlBounds.IsEmpty)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            Rect parentBounds = VisualTreeHelper.GetDescendantBounds(visual);
            if (parentBounds.IsEmpty)
            {
                // Falls back to the main window's size when the containing visual has no bounds.
                parentBounds = new Rect(0, 0, Application.Current.MainWindow.ActualWidth, Application.Current.MainWindow.Height);
            }

            parentBounds.Width = parentBounds.Width / transformationX;
            parentBounds.Height = parentBounds.Height / transformationY;

            // PointToScreen returns device pixels; dividing by the scale factors below gives
            // device-independent values. At a scale of 1.5, (900, 600) becomes (600, 400).
            Point displayPos = target.PointToScreen(controlBounds.BottomLeft);
            s_trace.TraceEvent(TraceEventType.Information, 0, $"GetDisplayPos() target text box pixel pos={displayPos}");
            Point displayPosUpperLeft = target.PointToScreen(controlBounds.TopLeft);
            Point parentDisplayPosMax = visual.PointToScreen(parentBounds.BottomRight);
            displayPos.X = displayPos.X / transformationX;
            displayPos.Y = displayPos.Y / transformationY;
            displayPosUpperLeft.Y = displayPosUpperLeft.Y / transformationY;
            displayPosUpperLeft.X = displayPosUpperLeft.X / transformationX;

            // Keeps the right edge inside the area. For example, with the area's right edge at
            // 1280, a width of 800 and X at 700, X becomes 480.
            if ((displayPos.X + keyboardWidth) > parentDisplayPosMax.X)
            {
                displayPos.X = parentDisplayPosMax.X - keyboardWidth;
            }

            // Flips the keyboard above the box. For example, with the box's top at 400 and a
            // height of 300, Y becomes 400 - 300 - 4 = 96.
            if ((displayPos.Y + keyboardHeight) > parentDisplayPosMax.Y)
            {
                displayPos.Y = displayPosUpperLeft.Y - keyboardHeight - 4;
            }
            else
            {
                displayPos.Y = displayPos.Y + 2;
            }

            // This converted point is used only for the comparisons with the owner's position; the
            // value returned is displayPos.
            Point resAbsolutePos = source.CompositionTarget.TransformFromDevice.Transform(displayPos);

            Point KeyboardWindowWindowAbsolutePos = GetKeyboardWindowWindowAbsolutePos();

            s_trace.TraceEvent(TraceEventType.Information, 0, string.Format($"GetDisplayPos() target pos={resAbsolutePos} owner pos={KeyboardWindowWindowAbsolutePos}"));

            // Each axis is clamped separately so that the keyboard never starts left of or above
            // the owner window.
            if (resAbsolutePos.X < KeyboardWindowWindowAbsolutePos.X)
            {
                displayPos.X = KeyboardWindowWindowAbsolutePos.X;
            }
            if (resAbsolutePos.Y < KeyboardWindowWindowAbsolutePos.Y)
            {
                displayPos.Y = KeyboardWindowWindowAbsolutePos.Y;
            }

            return displayPos;
        }

        private Point GetKeyboardWindowWindowAbsolutePos()
        {
            // Without an owner, the screen origin is used, so the clamp has no effect for
            // non-negative positions.
            if (Owner == null)
            {
                return new Point(0, 0);
            }
            return new Point(Owner.Left, Owner.Top);
        }

        #endregion Private Functions

        #endregion Functions

        /// <summary>
        /// AttachToControl places the keyboard next to the text box through GetDisplayPos; Center
        /// centres it on the text box's window.
        /// </summary>
        public enum VirtualKeyboardPositioningMode
        {
            AttachToControl,
            Center
        }
    }
}
