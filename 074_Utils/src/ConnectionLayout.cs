/*
 * Turns Windows power and session notifications into its own static events, and tracks the
 * application's lifecycle through flags set by explicit calls. The static constructor hooks
 * SystemEvents: suspend, resume, lock and unlock are forwarded as events, and session ending marks
 * the application as closing and runs JoinControl. Callers mark the start of start-up with
 * AddForm, its end with DetachContext, the start of closing with InsertServer and the final
 * shutdown with JoinControl, and each of the last three raises its matching event.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    public static class ConnectionLayout
    {
        /// <summary>
        /// GetSystemMetrics index that reports nonzero while the system is shutting down.
        /// </summary>
        private const int SmShuttingDown = 0x2000;

        public static event EventHandler SystemSuspendEvent;

        public static event EventHandler SystemResumeEvent;

        public static event EventHandler LockScreenEvent;

        public static event EventHandler UnlockScreenEvent;

        public static event EventHandler OpenAppEvent;

        public static event EventHandler CloseAppEvent;

        public static event EventHandler OnShutdownEvent;

        private static ControlType onBeginShutDownProgressEvent;
        public static ControlType OnBeginShutDownProgressCombiner
        {
            get { return onBeginShutDownProgressEvent; }
            private set { onBeginShutDownProgressEvent = value; }
        }

        private static bool applicationIsInitialising;
        private static bool applicationIsClosing;
        private static bool applicationIsShuttingDown;

        static ConnectionLayout()
        {
            // If anything here throws, the exception is discarded, so the remaining subscriptions
            // are skipped and the events tied to them never fire.
            try
            {
                OnBeginShutDownProgressCombiner = new ControlType();

                SystemEvents.PowerModeChanged += OnPowerModeChanged;
                SystemEvents.SessionSwitch += OnSessionSwitch;
                SystemEvents.SessionEnding += OnSystemShutDown;
            }
            catch (Exception)
            {
                
            }
        }

        private static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Other power modes, such as status changes, are ignored.
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    HandleEvent(SystemSuspendEvent);
                    break;
                case PowerModes.Resume:
                    HandleEvent(SystemResumeEvent);
                    break;
            }
        }

        private static void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    HandleEvent(LockScreenEvent);
                    break;
                case SessionSwitchReason.SessionUnlock:
                    HandleEvent(UnlockScreenEvent);
                    break;
            }
        }

        private static void OnSystemShutDown(object sender, SessionEndingEventArgs e)
        {
            applicationIsClosing = true;
            // Unsubscribing first means a repeated SessionEnding notification does not run the
            // shutdown sequence again.
            SystemEvents.SessionEnding -= OnSystemShutDown;
            JoinControl();
        }

        public static bool DisableDevice
        {
            get
            {
                // The system metric is queried on every read, so this turns true as soon as
                // Windows starts shutting down, even if SessionEnding was never received.
                bool systemShuttingDown = NativeMethods.GetSystemMetrics(SmShuttingDown) != 0;
                return applicationIsClosing || systemShuttingDown;
            }
        }

        public static bool ApplicationIsInitialising
        {
            get { return applicationIsInitialising; }
            private set { applicationIsInitialising = value; }
        }

        public static void AddForm()
        {
            ApplicationIsInitialising = true;
        }

        public static void DetachContext()
        {
            ApplicationIsInitialising = false;
            HandleEvent(OpenAppEvent);
        }

        public static void InsertServer()
        {
            // The flag is set before CloseAppEvent is raised, so handlers already see
            // ApplicationHasBegunShuttingDown as true.
            applicationHasBegunShuttingDown = true;
            HandleEvent(CloseAppEvent);
            OnBeginShutDownProgressCombiner.CopyComponent();
        }

        private static bool applicationHasBegunShuttingDown;
        public static bool ApplicationHasBegunShuttingDown
        {
            get { return applicationHasBegunShuttingDown; }
            private set { applicationHasBegunShuttingDown = value; }
        }

        public static bool ApplicationIsShuttingDown
        {
            get { return applicationIsShuttingDown; }
            private set { applicationIsShuttingDown = value; }
        }

        public static void JoinControl()
        {
            applicationIsShuttingDown = true;
            HandleEvent(OnShutdownEvent);
        }

        static private void HandleEvent(EventHandler e)
        {
            // The event's delegate was copied into the parameter, so the null check and the call
            // use the same snapshot; handlers always receive a null sender.
            if (e != null)
                e(null, new EventArgs());
        }

        static class NativeMethods
        {
            [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
            internal static extern int GetSystemMetrics(int nIndex);
        }
    }
}
