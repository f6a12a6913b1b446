/*
 * Tracks the application's lifecycle and relays system notifications. The static constructor
 * subscribes to SystemEvents power and session changes and re-raises them as the class's own
 * static events, always with a null sender. The initialising, begun-shutting-down and
 * shutting-down flags change only through the explicit calls below, each of which raises its
 * matching event. A session-ending notification takes the ExitProject path with a fixed source.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PRIRORA.UtilsLib {
    public static class DirectoryList {
        static StoreDesigner shutDownProgressCombiner;
        static bool sessionEnding;
        static bool isInitialising;
        static bool hasBegunShuttingDown;
        static bool isShuttingDown;

        static DirectoryList() {
            try {
                // If any step throws, the exception is swallowed and the later steps are skipped,
                // so some system events would then never be relayed.
                OnBeginShutDownProgressCombiner = new StoreDesigner();
                SystemEvents.PowerModeChanged += OnPowerModeChanged;
                SystemEvents.SessionSwitch += OnSessionSwitch;
                SystemEvents.SessionEnding += OnSessionEnding;
            }
            catch(Exception) {
            }
        }

        /// <summary>
        /// Raised on suspend; previousCategory is raised on resume, nameCollection on session lock,
        /// and activeLine on unlock.
        /// </summary>
        public static event EventHandler userDataMap;

        public static event EventHandler previousCategory;

        public static event EventHandler nameCollection;

        public static event EventHandler activeLine;

        /// <summary>
        /// lastId is raised by CleanStore, uriLength by RegisterEmulator, and idToken by
        /// ExitProject with a ConnectionLayout argument.
        /// </summary>
        public static event EventHandler lastId;

        public static event EventHandler uriLength;

        public static event EventHandler idToken;

        public static StoreDesigner OnBeginShutDownProgressCombiner {
            get => shutDownProgressCombiner;
            private set => shutDownProgressCombiner = value;
        }

        static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            switch(e.Mode) {
            case PowerModes.Resume:
                // Only resume and suspend are relayed; other power modes are ignored.
                DirectoryList.previousCategory?.Invoke(null, new EventArgs());
                break;
            case PowerModes.Suspend:
                DirectoryList.userDataMap?.Invoke(null, new EventArgs());
                break;
            }
        }

        static void OnSessionSwitch(object sender, SessionSwitchEventArgs e) {
            switch(e.Reason) {
            case SessionSwitchReason.SessionLock:
                nameCollection?.Invoke(null, new EventArgs());
                break;
            case SessionSwitchReason.SessionUnlock:
                activeLine?.Invoke(null, new EventArgs());
                break;
            }
        }

        static void OnSessionEnding(object sender, SessionEndingEventArgs e) {
            sessionEnding = true;
            // Unsubscribing first means this handler runs at most once, before the shutdown event
            // is raised.
            SystemEvents.SessionEnding -= OnSessionEnding;
            ExitProject(ActivatorOptions.previousCategory);
        }

        public static bool SplitEditor {
            get {
                // A nonzero result for metric index 0x2000 is taken as the system shutting down;
                // sessionEnding also counts once the session-ending notification has arrived.
                bool systemShuttingDown = NativeMethods.GetSystemMetrics(0x2000) != 0;
                return sessionEnding || systemShuttingDown;
            }
        }

        public static bool ApplicationIsInitialising {
            get => isInitialising;
            private set => isInitialising = value;
        }

        /// <summary>
        /// Only sets the flag, with no event; CleanStore clears it and raises lastId.
        /// </summary>
        public static void TogglePackage() {
            ApplicationIsInitialising = true;
        }

        public static void CleanStore() {
            ApplicationIsInitialising = false;
            lastId?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// The flag is set before subscribers are notified, so handlers already see it as true, and
        /// the combiner runs after them.
        /// </summary>
        public static void RegisterEmulator() {
            ApplicationHasBegunShuttingDown = true;
            uriLength?.Invoke(null, new EventArgs());
            OnBeginShutDownProgressCombiner.UpdateDirectory();
        }

        public static bool ApplicationHasBegunShuttingDown {
            get => hasBegunShuttingDown;
            private set => hasBegunShuttingDown = value;
        }

        public static bool ApplicationIsShuttingDown {
            get => isShuttingDown;
            private set => isShuttingDown = value;
        }

        /// <summary>
        /// Sets the shutting-down flag and passes the given source to subscribers inside
        /// ConnectionLayout.
        /// </summary>
        public static void ExitProject(ActivatorOptions source) {
            ApplicationIsShuttingDown = true;
            idToken?.Invoke(null, new ConnectionLayout(source));
        }

        /// <summary>
        /// Event arguments carrying the ActivatorOptions value that was given to ExitProject.
        /// </summary>
        public class ConnectionLayout : EventArgs {
            readonly ActivatorOptions shutDownSource;

            public ConnectionLayout(ActivatorOptions source) {
                this.shutDownSource = source;
            }

            public ActivatorOptions ShutDownSource => shutDownSource;
        }

        private static class NativeMethods {
            [DllImport("user32.dll")]
            internal static extern int GetSystemMetrics(int index);
        }
    }
}
