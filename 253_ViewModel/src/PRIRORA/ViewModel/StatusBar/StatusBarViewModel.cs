/*
 * Shows a single current message in the status bar, coloured by its message type. A message with a
 * positive duration starts a one-shot timer; when it fires and the bar still shows that message,
 * the bar falls back to the newest persistent entry in the shared StatusBarList, or clears.
 * Acknowledging a persistent entry raises the entries' static event, which triggers the same
 * fallback. A lock guards the timer across the display, timer and dispose paths, and a static flag
 * set by interpreter commands turns display on or off.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Media;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.ViewModel.StatusBar
{
    public class StatusBarViewModel : AssignerControlViewModel, IUserMessageDisplay
    {
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("StatusBarVM", true);

        private string _statusBarText;
        private Brush _statusBarBackground;
		/// <summary>
		/// Guards _timer, which DisplayUserMessage, OnTimer on a thread-pool thread and Dispose all
		/// replace or dispose.
		/// </summary>
		private readonly object _timerLockObj;
        private Timer _timer;
        private bool _disposed;
        /// <summary>
        /// The persistent entry last chosen by CurrentMessageExpired and the one AcknowledgeMessage
        /// acts on; null when none was found.
        /// </summary>
        private StatusBarListEntry _latestMessage;

        // CmdInterp

        private static bool _isEnabled = true;

        public StatusBarViewModel()
        {
            _statusBarText = "";
            _statusBarBackground = MsgColour.TransparentColour;
            _timerLockObj = new object();
            _timer = null;
            _disposed = false;

            // Subscribes to a static event, so this instance stays referenced until Dispose
            // unsubscribes.
            StatusBarListEntry.IsPersistentChanged += HidePersistentMessage;
        }



        /// <summary>
        /// Runs once before the type is first used, so the StatusBar commands are registered a
        /// single time however many instances exist.
        /// </summary>
        static StatusBarViewModel()
        {
            // CmdInterp

            var addinType = new CmdLevel("StatusBar", "Status Bar commands");

            addinType.AddCmd(
                new Cmd(
                    "IsDisplayEnabled",
                    "Shows whether the display is enabled.",
                    IsEnabled_cmd));

            addinType.AddCmd(
                new Cmd(
                    "SetDisplayEnabled",
                    "<true|false> Enables/Disables the display.",
                    SetIsEnabled_cmd,
                    new MandatoryArgument("enabled", "true/false")));

            Interp.Instance.AddCmd(addinType);

            // CmdInterp
        }


        /// <summary>
        /// Perform any remaining initialization that will be done after the loading completion event.
        /// </summary>
        protected override void LoadComplete()
        {
            // If the control is null, only an error is traced and this view model is not made its
            // default message display.
            if (EventAssignerControl != null)
            {
                EventAssignerControl.SetDefaultMessageDisplay(this);
            }
            else
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "Assigner control was null when creating status bar!");
            }
        }

         public string StatusBarText
        {
            get
            {
                return _statusBarText;
            }
            set
            {
                if (value == _statusBarText)
                {
                    return;
                }
                _statusBarText = value;
                OnPropertyChanged("StatusBarText");
            }
        }

        public Brush StatusBarBackground
        {
            get
            {
                return _statusBarBackground;
            }
            set
            {
                if (Equals(value, _statusBarBackground))
                {
                    return;
                }
                _statusBarBackground = value;
                OnPropertyChanged("StatusBarBackground");
            }
        }

        protected override void HandleDisplay(ValueEventArgs e)
        {


        }

        /// <summary>
        /// Unsubscribing the static event lets this instance be collected; the timer is disposed
        /// under the lock so a concurrent DisplayUserMessage cannot swap it mid-dispose, and
        /// _disposed makes repeat calls skip this work while base.Dispose still runs each time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    StatusBarListEntry.IsPersistentChanged -= HidePersistentMessage;
                    lock (_timerLockObj)
                    {
                        if (_timer != null)
                        {
                            _timer.Dispose();
                            _timer = null;
                        }
                    }
                }

                _disposed = true;
            }
            base.Dispose(disposing);
        }

        void IUserMessageDisplay.DisplayUserMessage(MsgEventArgs msgArgs)
        {
            // The flag is static, so disabling it through the command silences every status bar
            // instance.
            if (!_isEnabled)
            {
                return;
            }

            if (!ProcessUtil.IsInDevelopmentMode)
            {
                if (msgArgs is DebugMsgEventArgs || msgArgs is DebugErrorMsgEventArgs)
                {
                    return;
                }
            }

            _trace.TraceEvent(TraceEventType.Verbose, 0, "Status bar wants to display a user message \"{0}\"", msgArgs.Message);

            var newBrush = MsgColour.DefaultBrushColour;
            MsgColour.GetMsgBrush(msgArgs.GetType(), ref newBrush);

            var msgPrefix = MsgPrefix.GetMsgPrefix(msgArgs);

            var message = msgPrefix + msgArgs.Message;

            // Any pending timer is dropped first so only the newest message can expire; zero or
            // negative durations start no timer, leaving the message until another replaces it.
            lock (_timerLockObj)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                if (msgArgs.Duration.GetDurationInSeconds() > 0)
                {
                    // The message hash is the timer state and period -1 makes it fire once; a
                    // 3-second duration, for example, fires after 3000 ms.
                    _timer = new Timer(OnTimer, message.GetHashCode(), msgArgs.Duration.GetDurationInSeconds()*1000, -1);
                }
            }

            StatusBarText = message;
            StatusBarBackground = newBrush;
        }

        private void OnTimer(object state)
        {
            try
            {
                // The dispose method should do this, but I don't trust Timers

                lock (_timerLockObj)
                {
                    // A null timer means Dispose or a later message with no expiry already cleared
                    // it, so the callback ends.
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                    else
                    {
                        return;
                    }
                }

                var msgHash = (Int32)state;
                // Expires only if the bar still shows text with the hash this timer was started
                // for, so a newer message shown meanwhile is normally left alone.
                if (StatusBarText != null && StatusBarText.GetHashCode() == msgHash)
                {
                    CurrentMessageExpired();
                }
            }
            catch (Exception e)
            {
                _trace.TraceEvent(TraceEventType.Error, 0, "TimerCallback exception: {0}", e);
            }
        }

        private void HidePersistentMessage(object sender, EventArgs e)
        {
            CurrentMessageExpired();
        }

        public void CurrentMessageExpired()
        {
            // The list is newest-first, so this is the newest still-persistent entry; it replaces
            // whatever the bar shows, even an unexpired temporary message.
            _latestMessage = Singleton<StatusBarList>.Instance.GetLatestPersistentMessage();

            if (_latestMessage != null)
            {
                StatusBarText = _latestMessage.Text;
                StatusBarBackground = _latestMessage.EntryBrush;
            }
            else
            {
                StatusBarText = "";
                StatusBarBackground = MsgColour.TransparentColour;
            }


        }

        /// <summary>
        /// Acknowledging raises IsPersistentChanged, which runs CurrentMessageExpired again and so
        /// shows the next persistent entry or clears the bar.
        /// </summary>
        public void AcknowledgeMessage()
        {
            if (_latestMessage != null)
            {
                _latestMessage.AcknowledgeEntry();
            }
        }

        private static void IsEnabled_cmd()
        {
            Console.WriteLine("Status bar display is {0}", _isEnabled ? "enabled" : "disabled");
        }

        private static void SetIsEnabled_cmd(UserArgumentValues reg)
        {
            // The out argument writes straight into the static flag, after which the new state is
            // printed.
            reg.GetBoolValueForArgument("enabled", out _isEnabled);
            IsEnabled_cmd();
        }
    }
}
