/*
 * Turns Windows system events and application lifecycle calls into static events and flags. The
 * static constructor subscribes to power-mode, session-switch and session-ending notifications,
 * and suspend, resume, lock and unlock each raise one matching event. CheckMenuItem and HideMethod
 * bracket start-up, ExtractBuilder raises an event and then calls the shared
 * ActionServiceStubLoader, and DisposeDirectory marks shutdown. Each event is raised with a null
 * sender and empty EventArgs.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PRIRORA.UtilsLib
{
    public static class NodeDictionaryStubLoader
    {
        public static event EventHandler urlList;

        public static event EventHandler cancelInitialized;

        public static event EventHandler parentVersion;

        public static event EventHandler childUrl;

        public static event EventHandler userDataID;

        public static event EventHandler categoryID;

        public static event EventHandler keywordsCount;

        /// <summary>
        /// GetSystemMetrics index that reports whether the process runs in a remote session; a
        /// nonzero result means it does.
        /// </summary>
        const int SM_REMOTESESSION = 0x1000;

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        public static extern int QuoteSymbol(int index);

        static bool isWindowsShuttingDown;

        static ActionServiceStubLoader onBeginShutDownProgressCombiner;
        public static ActionServiceStubLoader OnBeginShutDownProgressCombiner
        {
            get { return onBeginShutDownProgressCombiner; }
            private set { onBeginShutDownProgressCombiner = value; }
        }

        static NodeDictionaryStubLoader()
        {
            // Any failure while subscribing is swallowed, so type initialisation does not throw;
            // handlers that were not attached simply never fire.
            try
            {
                OnBeginShutDownProgressCombiner = new ActionServiceStubLoader();
                SystemEvents.PowerModeChanged += OnPowerModeChanged;
                SystemEvents.SessionSwitch += OnSessionSwitch;
                SystemEvents.SessionEnding += OnSessionEnding;
            }
            catch (Exception) { }
        }

        static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    RaiseEvent(cancelInitialized);
                    break;
                case PowerModes.Suspend:
                    RaiseEvent(urlList);
                    break;
            }
        }

        static void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    RaiseEvent(parentVersion);
                    break;
                case SessionSwitchReason.SessionUnlock:
                    RaiseEvent(childUrl);
                    break;
            }
        }

        /// <summary>
        /// Indicates that Windows is shutting down by setting isWindowsShuttingDown to true
        /// </summary>
        static void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            isWindowsShuttingDown = true;
            // Unsubscribing before the shutdown work means a repeated SessionEnding notification
            // cannot run this a second time.
            SystemEvents.SessionEnding -= OnSessionEnding;
            DisposeDirectory();
        }

        /// <summary>
        /// True once session ending has been seen, or while GetSystemMetrics reports a remote
        /// session; the metric is queried again on every read.
        /// </summary>
        public static bool ResolveDockingPane
        {
            get
            {
                bool isSessionLocked = QuoteSymbol(SM_REMOTESESSION) != 0;

                return isWindowsShuttingDown || isSessionLocked;
            }
        }

        static bool applicationIsInitialising;
        public static bool ApplicationIsInitialising
        {
            get { return applicationIsInitialising; }
            private set { applicationIsInitialising = value; }
        }

        public static void CheckMenuItem()
        {
            ApplicationIsInitialising = true;
        }

        public static void HideMethod()
        {
            ApplicationIsInitialising = false;
            RaiseEvent(userDataID);
        }

        public static void ExtractBuilder()
        {
            RaiseEvent(categoryID);
            // The event goes out before the combiner runs, so handlers see it first.
            OnBeginShutDownProgressCombiner.QuoteOptions();
        }

        static bool applicationIsShuttingDown;
        public static bool ApplicationIsShuttingDown
        {
            get { return applicationIsShuttingDown; }
            private set { applicationIsShuttingDown = value; }
        }

        public static void DisposeDirectory()
        {
            // The flag is set before raising, so handlers already read ApplicationIsShuttingDown
            // as true.
            ApplicationIsShuttingDown = true;
            RaiseEvent(keywordsCount);
        }

        static void RaiseEvent(EventHandler handler)
        {
            EventHandler eventHandler = handler;

            // Events without subscribers arrive here as null and are skipped.
            if (eventHandler != null)
            {
                eventHandler(null, new EventArgs());
            }
        }
    }
}
