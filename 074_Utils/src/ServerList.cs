/*
 * Turns Windows power, session-switch and session-ending notifications into this class's own
 * static events, and tracks the application's start-up and shutdown phases in static flags. The
 * static constructor creates the BitmapInfo and subscribes the three SystemEvents handlers. Each
 * handler maps one system change to one event. Callers move the phase forward with ChangeAssembly,
 * then CheckWindow, then DeployBuilder and BuildCondition. ShowIcon reports whether the session or
 * the OS is shutting down.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    public static class ServerList
    {
        /// <summary>
        /// Index passed to GetSystemMetrics through LoadClient; ShowIcon treats a nonzero result as
        /// the OS shutting down.
        /// </summary>
        private const int SM_SHUTTINGDOWN = 0x2000;

        [DllImportAttribute("user32.dll", EntryPoint = "GetSystemMetrics")]
        public static extern int LoadClient(int index);

        public static event EventHandler sessionPosition;
        public static event EventHandler rootUri;
        public static event EventHandler syncObjectCache;
        public static event EventHandler optionsInitialized;

        public static event EventHandler sessionCount;
        public static event EventHandler filterCache;
        public static event EventHandler childFilter;
          
        /// <summary>
        /// Set only by BuildServer and never cleared, so ShowIcon stays true once the session has
        /// begun ending.
        /// </summary>
        private static bool sessionEnding;
        private static BitmapInfo progressCombiner;

        static ServerList()
        {
            // Any exception here is swallowed, so a failure part way leaves the later handlers
            // unsubscribed.
            try
            {
                OnBeginShutDownProgressCombiner = new BitmapInfo();
                SystemEvents.PowerModeChanged += AllocateCommand;
                SystemEvents.SessionSwitch += PrintGroup;
                SystemEvents.SessionEnding += BuildServer;

            }
            catch (Exception)
            {
            }
        }

        public static BitmapInfo OnBeginShutDownProgressCombiner
        {
            get { return progressCombiner; }
            private set { progressCombiner = value; }
        }

        #region SystemEvents Handlers

        private static void AllocateCommand(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    DisposeMemory(sessionPosition);
                    break;
                case PowerModes.Resume:
                    DisposeMemory(rootUri);
                    break;
                // StatusChange, and any mode not listed, raises no event.
                case PowerModes.StatusChange:
                    break;
            }
        }

        private static void PrintGroup(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    DisposeMemory(syncObjectCache);
                    break;
                case SessionSwitchReason.SessionUnlock:
                    DisposeMemory(optionsInitialized);
                    break;
                // Reasons other than lock and unlock raise nothing.
                default:
                    return;
            }
        }

        private static void BuildServer(object sender, SessionEndingEventArgs e)
        {
            sessionEnding = true;
            // Unsubscribing makes the ending work run at most once per session.
            SystemEvents.SessionEnding -= BuildServer;
            BuildCondition();
        }

        #endregion

        public static bool ShowIcon {
            get {
                // GetSystemMetrics is queried on every read, even when sessionEnding already
                // decides the result.
                bool shuttingDown = LoadClient(SM_SHUTTINGDOWN) != 0;
                if (!sessionEnding)
                    return shuttingDown;
                return true;
            }
        }

        public static bool ApplicationIsInitialising { get; private set; }
        public static void ChangeAssembly()
        {
            ApplicationIsInitialising = true;
        }

        /// <summary>
        /// Meant to follow ChangeAssembly; clears the initialising flag before raising
        /// sessionCount.
        /// </summary>
        public static void CheckWindow()
        {
            ApplicationIsInitialising = false;
            DisposeMemory(sessionCount);
        }

        public static void DeployBuilder()
        {
            ApplicationHasBegunShuttingDown = true;
            DisposeMemory(filterCache);
            OnBeginShutDownProgressCombiner.DetachPane();//Domain Unloading may be occurring
        }

        public static bool ApplicationHasBegunShuttingDown { get; private set; }
        public static bool ApplicationIsShuttingDown { get; private set; }
        public static void BuildCondition()
        {
            ApplicationIsShuttingDown = true;
            DisposeMemory(childFilter);
        }

        /// <summary>
        /// Raises the handler with a null sender and a new EventArgs; with no subscribers it does
        /// nothing.
        /// </summary>
        private static void DisposeMemory(EventHandler handler)
        {
            var copy = handler;
            if (copy != null)
                copy(null, new EventArgs());
        }
    }
}
