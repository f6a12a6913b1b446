/*
 * Code-behind for a WPF on-screen keyboard panel. It turns button clicks and touches into bubbling
 * routed events for a host (switch keyboard, caps lock, shift, close requested) and forwards
 * editing commands such as select, copy, paste and selection moves to the embedded
 * keyboardTextDisplay. The caps lock state lives in KeyboardWindow.Instance. A single click arms a
 * shared 200 ms timer whose tick cycles the shift state, while a mouse double-click or a quick,
 * nearby second touch toggles the lock and stamps a tick count that suppresses a pending
 * single-click action for one second. SetKeyboardContext is called when a target box is attached:
 * it copies the box's text, shows or hides the prev/next buttons, binds assigner controls for
 * navigation and subscribes to title changes, which RaiseCloseRequestedEvent unsubscribes. The
 * most recently constructed instance is held statically so that the static timer tick and the
 * static callbacks reach it.
 */
using PRIRORA;
using PRIRORA.AssignerLib;
using PRIRORA.VirtualKeyboard;
using PRIRORA.WpfCustomControls;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.VirtualKeyboard
{
    public partial class CommonKeyboard : KeyboardBase
    {
        #region Member Variables

        /// <summary>
        /// Trace source named after the class; the verbose traces below record each caps lock state
        /// change and the events raised with it.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(CommonKeyboard));

        /// <summary>
        /// Most recently constructed keyboard. The timer is static and shared, so its tick handler
        /// finds the keyboard to act on through this field.
        /// </summary>
        private static CommonKeyboard s_instance;
        /// <summary>
        /// Single-click delay timer, created once in the static constructor and null in the
        /// designer.
        /// </summary>
        private static readonly DispatcherTimer s_clickWaitTimer;

        /// <summary>
        /// Fallback title that UpdateKeyboardTitle shows whenever the supplied title is null, empty
        /// or whitespace.
        /// </summary>
        private const string TitleString = "Please enter a valid value";

        /// <summary>
        /// Measures the time between touches on the caps lock key. It starts unstarted, so the
        /// first touch reads an elapsed time of zero and can never count as a double tap.
        /// </summary>
        private readonly Stopwatch              m_clickTimer = new Stopwatch();
        /// <summary>
        /// Static hooks that let other code cancel a one-shot shift, or refresh copy/paste
        /// enabling, on the newest keyboard without holding a reference to it.
        /// </summary>
        internal static  ContextAttributeViewOptions CancelShiftCallback;
        internal static  SelectionStackViewOptions RefreshCopyEnabledCallback;
        internal static  SelectionStackViewOptions RefreshPasteEnabledCallback;
        /// <summary>
        /// Set by SetKeyboardContext when the target box carries a previous-function specifier;
        /// OnPrevClick uses it to choose between the assigner control and direct navigation.
        /// </summary>
        private          bool                       m_hasPreviousControl;
        /// <summary>
        /// Same as m_hasPreviousControl, for the next-function specifier and OnNextClick.
        /// </summary>
        private          bool                       m_hasNextControl;
        /// <summary>
        /// Last value passed to OnPasswordVisibilityIconClicked; OnRefreshCopyEnabled keeps Copy
        /// disabled while it is true.
        /// </summary>
        private          bool                       m_lastPwShowingState;
        /// <summary>
        /// Environment.TickCount at the last caps lock double action, read by
        /// OnCapsLockKeyClickDelayExpired to drop a single-click action that follows within one
        /// second.
        /// </summary>
        private          int                        m_lastValidTouchTickCount;
        /// <summary>
        /// Position of the previous caps lock touch relative to this control, compared with the
        /// next touch in IsDoubleTap.
        /// </summary>
        private          Point                      m_lastPosition;
        /// <summary>
        /// Makes LoadAutomationHelpers create the two assigner controls only once per instance.
        /// </summary>
        private          bool                       m_initialized;

        #endregion Member Variables
                
        internal delegate void ContextAttributeViewOptions();
        internal delegate void SelectionStackViewOptions(bool enable);

        //  Constructor
        public CommonKeyboard()
        {
            // Assigned before InitializeComponent so the static tick handler and callbacks already
            // target this instance.
            s_instance = this;
            InitializeComponent();

            // These static delegates are replaced on every construction, so only the newest
            // keyboard receives them and older instances are not kept reachable through them.
            CancelShiftCallback       = OnCancelShift;
            RefreshCopyEnabledCallback           = OnRefreshCopyEnabled;
            RefreshPasteEnabledCallback          = OnRefreshPasteEnabled;

            // Stops a delay armed through an earlier instance, so its tick cannot flip caps lock
            // on this new keyboard; the null-conditional covers the designer, where no timer
            // exists.
            s_clickWaitTimer?.Stop();
        }

        /// <summary>
        /// Registers the four bubbling routed events once per type, before any instance can
        /// subscribe to them.
        /// </summary>
        static CommonKeyboard()
        {
            SwitchKeyboardEvent     = EventManager.RegisterRoutedEvent("SwitchKeyboard",     RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CommonKeyboard));
            CapsLockEvent           = EventManager.RegisterRoutedEvent("CapsLock",           RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CommonKeyboard));
            ShiftEvent              = EventManager.RegisterRoutedEvent("Shift",              RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CommonKeyboard));
            CloseRequestedEvent     = EventManager.RegisterRoutedEvent("CloseRequested",     RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CommonKeyboard));

            // No timer is created in the designer, so s_clickWaitTimer stays null there.
            if (!ProcessUtil.IsInDesignMode)
            {
                // create a timer used to delay the caps lock single-click action
                s_clickWaitTimer = new DispatcherTimer(new(0, 0, 0, 0, 200), DispatcherPriority.Background, mouseWaitTimer_Tick,
                                                   Dispatcher.CurrentDispatcher);
            }
        }

        #region Properties

        /// <summary>
        /// Assigner control that fires the "go to previous" function; it stays null until
        /// LoadAutomationHelpers runs outside the designer.
        /// </summary>
        private AutoEventAssignerControl PrevExecuterControl { get; set; }

        private AutoEventAssignerControl NextExecuterControl { get; set; }

        /// <summary>
        /// Both boxes belong to keyboardTextDisplay. The text box holds the edited text, and
        /// OnPasswordVisibilityIconClicked fills the password box.
        /// </summary>
        internal PriroraTextBox                 KeyboardTextBox => keyboardTextDisplay.KeyboardTextBox;
        internal PasswordBox                PasswordBox     => keyboardTextDisplay.PasswordTextBox;

        /// <summary>
        /// Stored in KeyboardWindow's dependency property so XAML can bind to it on this control;
        /// the handlers below read and write KeyboardWindow.Instance.CapsLockStatus instead.
        /// </summary>
        public CapsLockState CapsLockStatus
        {
            get => (CapsLockState)GetValue(KeyboardWindow.CapsLockStatusProperty);
            set => SetValue(KeyboardWindow.CapsLockStatusProperty, value);
        }

        #endregion Properties

        #region Routed Events

        public static readonly RoutedEvent SwitchKeyboardEvent;

        public        event   RoutedEventHandler SwitchKeyboard
        {
            add => AddHandler(SwitchKeyboardEvent, value);
            remove => RemoveHandler(SwitchKeyboardEvent, value);
        }

        void RaiseSwitchKeyboardEvent()
        {
            RaiseEvent(new(SwitchKeyboardEvent));
        }

        public static readonly RoutedEvent CapsLockEvent;

        public event RoutedEventHandler CapsLock
        {
            add => AddHandler(CapsLockEvent, value);
            remove => RemoveHandler(CapsLockEvent, value);
        }

        /// <summary>
        /// The trace runs after the event is raised, so it logs the state as handlers left it.
        /// </summary>
        void RaiseCapsLockEvent()
        {
            RaiseEvent(new RoutedEventArgs(CapsLockEvent) {Source = this});
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "RaiseCapsLockEvent Raising CapsLockEvent with CapsLockStatus = {0}", KeyboardWindow.Instance.CapsLockStatus);
        }

        public static readonly RoutedEvent ShiftEvent;

        public        event   RoutedEventHandler       Shift
        {
            add => AddHandler(ShiftEvent, value);
            remove => RemoveHandler(ShiftEvent, value);
        }

        void RaiseShiftEvent()
        {
            RaiseEvent(new RoutedEventArgs(ShiftEvent) {Source = this});
        }

        public static readonly RoutedEvent CloseRequestedEvent;

        public        event   RoutedEventHandler       CloseRequested
        {
            add => AddHandler(CloseRequestedEvent, value);
            remove => RemoveHandler(CloseRequestedEvent, value);
        }

        /// <summary>
        /// Detaches the title handler from the current target before raising the event, so a closed
        /// keyboard stops following that box's title. The new delegate equals the one added in
        /// SetKeyboardContext because both have the same target and method.
        /// </summary>
        internal void RaiseCloseRequestedEvent()
        {
            PriroraTextBox tbx = KeyboardWindow.Instance.GetTarget();
            if (tbx != null)
            {
                tbx.RemoveHandler(Context.KeyboardTitleChangedEvent, new RoutedEventHandler(UpdateKeyboardTitle));
            }
            RaiseEvent(new RoutedEventArgs(CloseRequestedEvent) {Source = this});
        }

        #endregion Routed Events

        /// <summary>
        /// Runs 200 ms after a caps lock click unless a double-click stopped the timer first. It
        /// stops the timer on entry so each Start yields one tick, and the debug name is cleared in
        /// finally even if the action throws.
        /// </summary>
        private static void mouseWaitTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CommonKeyboard.MouseWaitTimerTick");
                s_clickWaitTimer.Stop();
                CommonKeyboard commonKeyboard = s_instance;
                if (s_instance != null)
                {
                    commonKeyboard.OnCapsLockKeyClickDelayExpired();
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Stamps the tick count first so a pending click delay expiring within the next second
        /// does nothing. OnCancelShift turns UppercaseOnce into Lowercase, so the toggle then gives
        /// Lowercase to UppercaseLock, UppercaseOnce to UppercaseLock, and UppercaseLock to
        /// Lowercase.
        /// </summary>
        private void OnCapsLockKeyPressedWhileAlreadyDown(object sender, TouchEventArgs e)
        {
            m_lastValidTouchTickCount = Environment.TickCount;
            OnCancelShift();

            KeyboardWindow.Instance.CapsLockStatus =
                (KeyboardWindow.Instance.CapsLockStatus == CapsLockState.UppercaseLock
                     ? CapsLockState.Lowercase
                     : CapsLockState.UppercaseLock);
            s_trace.TraceEvent(
                TraceEventType.Verbose, 0,
                "ProcessCapsLockDoubleTouch set CapsLockStatus = {0} calling RaiseCapsLockEvent",
                KeyboardWindow.Instance.CapsLockStatus);

            RaiseCapsLockEvent();
        }

        /// <summary>
        /// A single tap is left unhandled and continues as an ordinary press; only a double tap
        /// toggles the lock and is marked handled.
        /// </summary>
        private void CapsLockKeyButton_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            bool isDoubleTap = IsDoubleTap(e);

            if (isDoubleTap)
            {
                OnCapsLockKeyPressedWhileAlreadyDown(sender, e);
                e.Handled = true;
            }
        }

        private void NumericKeyButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseSwitchKeyboardEvent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseCloseRequestedEvent();
        }

        private void CapsLockButton_Click(object sender, RoutedEventArgs e)
        {
            // Start the 200 msec timer, so if the click is not a double-click, the caps lock is changed
            s_clickWaitTimer.Start();
            // Marking the click handled keeps it from bubbling past this keyboard.
            e.Handled = true;
        }

        private void CapsLockKeyButton_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Stop the timer for the single-click event, as we want to act as if only one MouseDoubleClick message was sent
            s_clickWaitTimer.Stop();
            e.Handled = true;
            // Same stamp-then-toggle sequence as the double-tap path. Example: from UppercaseOnce,
            // OnCancelShift drops to Lowercase and raises Shift, and the toggle then sets
            // UppercaseLock and raises CapsLock.
            m_lastValidTouchTickCount = Environment.TickCount;
            OnCancelShift();

            KeyboardWindow.Instance.CapsLockStatus =
                (KeyboardWindow.Instance.CapsLockStatus == CapsLockState.UppercaseLock
                     ? CapsLockState.Lowercase
                     : CapsLockState.UppercaseLock);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "CapsLockKeyButton_MouseDoubleClick set CapsLockStatus = {0}",
                               KeyboardWindow.Instance.CapsLockStatus.ToString());

            RaiseCapsLockEvent();
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            OnSelectClick();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            OnCopyClick();
        }

        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            OnPasteClick();
        }

        private void IncrementButton_Click(object sender, RoutedEventArgs e)
        {
            OnIncClick();
        }

        private void DecrementButton_Click(object sender, RoutedEventArgs e)
        {
            OnDecClick();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            OnUpClick();
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            OnDownClick();
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            OnPrevClick();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            OnNextClick();
        }

        private void EscapeButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseCloseRequestedEvent();
        }

        /// <summary>
        /// The close goes ahead only when GetVisibleEnterButton returns an enabled button. Otherwise
        /// nothing happens.
        /// </summary>
        private void ConfirmClose_Click(object sender, RoutedEventArgs e)
        {
            KeyboardButtonBase button = KeyboardWindow.Instance.GetVisibleEnterButton();
            if (button == null || button.IsEnabled == false)
                return;

            // The edited text is written to the target before the close event, so the value
            // survives closing.
            KeyboardWindow.Instance.SetTargetTextBoxText();
            RaiseCloseRequestedEvent();
        }

        public void ToggleValuePositive()
        {
            keyboardTextDisplay.ToggleValuePositive();
        }

        public void ClearInputValue()
        {
            keyboardTextDisplay.ClearInputValue();
        }

        #region Double Touch detect

        /// <summary>
        /// Takes each axis's absolute offset by flipping its sign and compares it with the
        /// threshold separately, so the accepted area is a square. With a threshold of 40, an
        /// offset of (30, -35) passes and (41, 0) fails.
        /// </summary>
        static bool IsDoubleTap(Point newPosition, Point previousPosition, int thresholdDistance)
        {
            Vector distance = Point.Subtract(newPosition, previousPosition);
            if((distance.X * ((distance.X < 0) ? -1 : 1)) > thresholdDistance)
                return false;

            if ((distance.Y * ((distance.Y < 0) ? -1 : 1)) > thresholdDistance)
                return false;

            return true;
        }

        private void LoadAutomationHelpers()
        {
            // Skipped in the designer, where the helper controls stay null.
            if (ProcessUtil.IsInDesignMode == false && m_initialized == false)
            {
                m_initialized = true;
                PrevExecuterControl = new("Automatic", AssignerRegularity.PerConsole, 0, 0);
                NextExecuterControl = new("Automatic", AssignerRegularity.PerConsole, 0, 0);
            }
        }

        /// <summary>
        /// The parameter textbox is the target control, while textBox is this keyboard's own
        /// display box. The prev/next flags are recomputed on every call, so a box without
        /// specifiers clears what an earlier box set.
        /// </summary>
        internal void SetKeyboardContext(TextBox textbox, ContextType type, string initialValue = null)
        {
            LoadAutomationHelpers();
            TextBox textBox = (TextBox)KeyboardTextBox;

            // Only null falls back to the target's text; an empty initialValue leaves the display
            // empty. The caret is then placed after the last character.
            textBox.Text = initialValue ?? textbox.Text;
            textBox.CaretIndex = textBox.Text.Length;

            // hide prev/next buttons if they won't do anything
            Visibility visibility = ContextType.PrevNext == type ? Visibility.Visible : Visibility.Collapsed;
            prevButton.Visibility = visibility;
            nextButton.Visibility = visibility;

            // The specifiers are read whatever the type, so the flags can be set even while the
            // buttons are collapsed.
            AssignerFunctionSpecifier prev = Context.GetGoToPreviousFunctionSpecifier(textbox);
            if (prev != null)
            {
                m_hasPreviousControl = true;
                AssignerHelpers.AssignControlToFunction(PrevExecuterControl, prev);
            }
            else
            {
                m_hasPreviousControl = false;
            }

            AssignerFunctionSpecifier next = Context.GetGoToNextFunctionSpecifier(textbox);
            if (next != null)
            {
                m_hasNextControl = true;
                AssignerHelpers.AssignControlToFunction(NextExecuterControl, next);
            }
            else
            {
                m_hasNextControl = false;
            }

            // The title handler is added only for PrevNext contexts. Any earlier copy on the same
            // box is removed first, so RaiseCloseRequestedEvent removes the only copy.
            if (ContextType.PrevNext == type)
            {
                // Removing before adding keeps at most one copy of the handler on the box when the
                // same box is attached twice.
                textbox.RemoveHandler(Context.KeyboardTitleChangedEvent, new RoutedEventHandler(UpdateKeyboardTitle));
                textbox.AddHandler(Context.KeyboardTitleChangedEvent, new RoutedEventHandler(UpdateKeyboardTitle));
            }
        }

        /// <summary>
        /// When the flag is true, Select, Copy and Paste are disabled, and the flag is remembered
        /// so later copy refreshes keep Copy off.
        /// </summary>
        internal void OnPasswordVisibilityIconClicked(bool displayPwVisibleIcon, string password)
        {
            m_lastPwShowingState = displayPwVisibleIcon;
            PasswordBox.Password = password;
            PasswordBox.SelectAll();
            Behaviours.SetPasswordMode(KeyboardTextBox, displayPwVisibleIcon);
            selectButton.IsEnabled = !displayPwVisibleIcon;
            copyButton.IsEnabled = !displayPwVisibleIcon;
            pasteButton.IsEnabled = !displayPwVisibleIcon;

            if (selectButton.Checked && displayPwVisibleIcon)
            {
                // if we were in the middle of selecting text, behave as if the user clicked
                // the Select button to stop
                keyboardTextDisplay.Deselect();
                OnSelectClick();
            }
        }

        /// <summary>
        /// Returns true only when this touch is within 40 units on each axis of the previous one
        /// and arrives less than 0.3 s after it. Position and stopwatch are updated on every call,
        /// so each tap becomes the reference for the next; three quick taps in place give false,
        /// true, true.
        /// </summary>
        private bool IsDoubleTap(TouchEventArgs e)
        {
            Point newPosition = e.GetTouchPoint(this).Position;
            bool tapsAreCloseInDistance = IsDoubleTap(newPosition, m_lastPosition, 40);
            m_lastPosition = newPosition;

            s_trace.TraceEvent(TraceEventType.Verbose, 0, "IsDoubleTap tapsAreCloseInDistance = {0}", tapsAreCloseInDistance);

            TimeSpan elapsed = m_clickTimer.Elapsed;
            m_clickTimer.Restart();

            bool tapsAreCloseInTime = elapsed != TimeSpan.Zero && elapsed < TimeSpan.FromSeconds(0.3);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "IsDoubleTap tapsAreCloseInTime = {0}", tapsAreCloseInTime);

            return tapsAreCloseInDistance && tapsAreCloseInTime;
        }

        #endregion Double Touch detect

        #region Button Click Handlers

        /// <summary>
        /// Toggles select mode: entering records the selection start index, and leaving clears the
        /// selection.
        /// </summary>
        private void OnSelectClick()
        {
            if (selectButton.Checked)
                keyboardTextDisplay.Deselect();
            else
                keyboardTextDisplay.SetSelectStartIndex();

            selectButton.Checked = !selectButton.Checked;
        }

        private void OnIncClick()
        {
            // Selection moves act only in select mode; otherwise the click does nothing.
            if (selectButton.Checked)
                keyboardTextDisplay.IncrementSelectIndex();
        }

        private void OnDecClick()
        {
            if (selectButton.Checked)
                keyboardTextDisplay.DecrementSelectIndex();
        }

        private void OnUpClick()
        {
            if (selectButton.Checked)
                keyboardTextDisplay.UpSelect();
        }

        private void OnDownClick()
        {
            if (selectButton.Checked)
                keyboardTextDisplay.DownSelect();
        }

        private void OnCopyClick()
        {
            keyboardTextDisplay.CopyToClipboard();
            // Paste is enabled right after a copy because the clipboard now holds content.
            OnRefreshPasteEnabled(true);
        }

        private void OnPasteClick()
        {
            keyboardTextDisplay.PasteFromClipboard();

            // Pasting ends select mode, as if Select had been clicked again.
            if (selectButton.Checked)
            {
                OnSelectClick();
            }
        }

        #endregion Button Click Handlers

        #region Automation Helpers

        /// <summary>
        /// With a bound specifier, navigation is injected through the assigner control; otherwise
        /// KeyboardWindow navigates directly, with true meaning previous.
        /// </summary>
        private void OnPrevClick()
        {
            if (m_hasPreviousControl)
                DoAutomationClick((AssignerControl)PrevExecuterControl);
            else
                DoAutomationClick(true);
        }

        private void OnNextClick()
        {
            if (m_hasNextControl)
                DoAutomationClick((AssignerControl)NextExecuterControl);
            else
                DoAutomationClick(false);
        }

        /// <summary>
        /// Like ConfirmClose, this needs a visible, enabled Enter button. It also does nothing
        /// unless HasValidPrevNextControl is true. The text is committed before moving so the value
        /// is kept, and the new text is selected so typing replaces it.
        /// </summary>
        void DoAutomationClick(bool prev)
        {
            KeyboardButtonBase button = KeyboardWindow.Instance.GetVisibleEnterButton();
            if (button == null || button.IsEnabled == false)
                return;

            if (KeyboardWindow.Instance.HasValidPrevNextControl())
            {
                KeyboardWindow.Instance.SetTargetTextBoxText();
                if (prev)
                    KeyboardWindow.Instance.GoToPrevious();
                else
                    KeyboardWindow.Instance.GoToNext();

                KeyboardTextBox.SelectAll();
            }
        }

        /// <summary>
        /// The text is committed before the switch press is injected, so the assigned function sees
        /// the new value.
        /// </summary>
        void DoAutomationClick(AssignerControl autoControl)
        {
            KeyboardButtonBase button = KeyboardWindow.Instance.GetVisibleEnterButton();
            if (button == null || button.IsEnabled == false)
                return;

            KeyboardWindow.Instance.SetTargetTextBoxText();
            AssignerHelpers.InjectSwitchPressInputToAssignerControl(autoControl);

            KeyboardTextBox.SelectAll();
        }

        #endregion Automation Helpers

        #region Language Changed

        internal void OnUILanguageChanged(CultureInfo newInputLanguage)
        {
            // change the surrogate input language for composition strings
            System.Windows.Input.InputLanguageManager.SetInputLanguage(KeyboardTextBox, newInputLanguage);
            System.Windows.Input.InputLanguageManager.SetInputLanguage(PasswordBox, newInputLanguage);
        }

        #endregion Language Changed

        #region Text Update

        internal void UpdateTextbox()
        {
            // Both the element focus and the keyboard focus are set on the box, and the text is
            // fully selected so the next key replaces it.
            KeyboardTextBox.Focus();
            KeyboardTextBox.SelectAll();
            Keyboard.Focus(KeyboardTextBox);
        }

        /// <summary>
        /// Overwrites only when the whole text is selected, meaning the user has not started
        /// editing; an empty box also qualifies because 0 equals 0. Example: "12" fully selected is
        /// replaced, while a caret inside "12" with no selection keeps it.
        /// </summary>
        internal void UpdateFromControl(TextBox source)
        {
            if (KeyboardTextBox.SelectionLength == KeyboardTextBox.Text.Length)
            {
                KeyboardTextBox.Text = source.Text;
                KeyboardTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Lowercase becomes UppercaseOnce and raises only Shift; UppercaseOnce or UppercaseLock
        /// becomes Lowercase and raises Shift, then CapsLock. Any other state is left unchanged.
        /// </summary>
        private void FlipState()
        {
            CapsLockState currentCapsLockState = KeyboardWindow.Instance.CapsLockStatus;

            switch (currentCapsLockState)
            {
                case CapsLockState.Lowercase:
                    KeyboardWindow.Instance.CapsLockStatus = CapsLockState.UppercaseOnce;
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "ToggleCapsLockState CapsLockStatus set to UppercaseOnce; calling RaiseShiftEvent");
                    RaiseShiftEvent();
                    break;
                case CapsLockState.UppercaseOnce:
                case CapsLockState.UppercaseLock:
                    KeyboardWindow.Instance.CapsLockStatus = CapsLockState.Lowercase;
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "ToggleCapsLockState CapsLockStatus set to Lowercase; Calling RaiseShiftEvent THEN RaiseCapsLockEvent");
                    RaiseShiftEvent();
                    RaiseCapsLockEvent();
                    break;
            }
        }

        private void OnCapsLockKeyClickDelayExpired()
        {
            // The unchecked uint subtraction keeps the elapsed time right across a TickCount wrap.
            // Example: last = int.MaxValue - 100 and now = int.MinValue + 100 gives 201 ms, so the
            // flip is suppressed.
            if (unchecked((uint)(Environment.TickCount - m_lastValidTouchTickCount)) > 1000)
            {
                FlipState();
            }
        }

        private void OnCancelShift()
        {
            // Only a one-shot shift is cancelled; a locked caps state is left untouched.
            if (KeyboardWindow.Instance.CapsLockStatus == CapsLockState.UppercaseOnce)
            {
                KeyboardWindow.Instance.CapsLockStatus = CapsLockState.Lowercase;
                s_trace.TraceEvent( TraceEventType.Verbose, 0, "OnCancelShift set CapsLockStatus = {0}", KeyboardWindow.Instance.CapsLockStatus);
                RaiseShiftEvent();
            }
        }

        private void OnRefreshCopyEnabled(bool enable)
        {
            // Copy stays disabled while the password is shown, whatever the caller asks.
            copyButton.IsEnabled = enable && !m_lastPwShowingState;
        }

        private void OnRefreshPasteEnabled(bool enable)
        {
            pasteButton.IsEnabled = enable;
        }

        /// <summary>
        /// Handles the target box's title change. It reads the title from the current target rather
        /// than from the event sender.
        /// </summary>
        private void UpdateKeyboardTitle(Object sender, RoutedEventArgs e)
        {
            string title = Context.GetKeyboardTitle(KeyboardWindow.Instance.GetTarget());
            UpdateKeyboardTitle(title);
        }

        internal void UpdateKeyboardTitle(string titleBarText)
        {
            // The fallback is written first and replaced only by a title that has visible
            // characters.
            lastValues.Text = TitleString;
            if (!String.IsNullOrWhiteSpace(titleBarText))
            {
                lastValues.Text = titleBarText;
            }
        }

        #endregion Text Update
    }
}
