/*
 * Base for objects that hold a connectivity mode and an active-connection flag and report changes
 * through two events. Each instance registers itself with the Connectivity singleton while it is
 * being constructed, and subclasses change the values through protected setters that trace and
 * raise the matching event. Handler exceptions are caught and logged, so a setter does not throw
 * back to its caller. Derived classes supply SetMode as the public way to request a mode.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public abstract class ConnectivitySetter
    {
        private static SeverityTraceSource Source = new SeverityTraceSource("ConnectivitySetter", SourceLevels.Information, true, false);
        private ConnectivityMode _connectivityMode;
        private bool _selectedConnection;

        /// <summary>
        /// Registration happens in the base constructor, before any derived constructor body runs,
        /// so the singleton gets the instance before subclass fields are set.
        /// </summary>
        protected ConnectivitySetter(ConnectivityMode connectivityMode, bool selectedConnection)
        {
            _connectivityMode = connectivityMode;
            _selectedConnection = selectedConnection;

            Singleton<Connectivity>.Instance.AddConnectivitySetter(this);
        }

        public class ConnectivityModeChangedEventArgs : EventArgs
        {
            private ConnectivityMode _connectivityMode;

            public ConnectivityModeChangedEventArgs()
            {
            }

            public ConnectivityMode ConnectivityMode
            {
                get { return _connectivityMode; }
                set { _connectivityMode = value; }
            }
        }

        public class ActiveConnectionStateEventArgs : EventArgs
        {
            private bool _selectedConnection;

            public ActiveConnectionStateEventArgs()
            {

            }

            public bool ActiveConnection
            {
                get { return _selectedConnection; }
                set { _selectedConnection = value; }
            }
        }

        #region Events

        public event EventHandler<ConnectivityModeChangedEventArgs> ConnectivityModeChanged;
        public event EventHandler<ActiveConnectionStateEventArgs> ActiveConnectionChanged;

        #endregion

        #region Summary
        /// <summary>
        /// Setting always raises ConnectivityModeChanged, even if the value is unchanged; callers compare first
        /// when they need to.
        /// </summary>
        public ConnectivityMode Mode
        {
            get { return _connectivityMode; }
            // not programmatically accessible outside of this class or inheritance tree
            protected set
            {
                _connectivityMode = value;

                // If a handler throws, the new value is already stored, and handlers later in the
                // invocation list are not called for this change.
                try
                {
                    if (ConnectivityModeChanged != null)
                    {
                        Source.TraceEvent(TraceEventType.Information, 0,
                            "Mode: Call back with connectivity mode {0}",
                            _connectivityMode);
                        ConnectivityModeChanged(this,
                            new ConnectivityModeChangedEventArgs { ConnectivityMode = _connectivityMode });
                    }
                }
                catch (Exception ex)
                {
                    Source.TraceEvent(TraceEventType.Warning, 0,
                        "Mode: exception when running callback {0}",
                        ex);
                }
            }
        }
        #endregion

        #region Summary
        /// <summary>
        /// Same behaviour as Mode: every set notifies, and handler exceptions are only
        /// logged.
        /// </summary>
        public bool ActiveConnection
        {
            get { return _selectedConnection; }
            // not programmatically accessible outside of this class or inheritance tree
            protected set
            {
                _selectedConnection = value;
                // As in Mode, the value is stored before the event is raised, and a throwing
                // handler stops any later handlers for this change.
                try
                {
                    if (ActiveConnectionChanged != null)
                    {
                        Source.TraceEvent(TraceEventType.Information, 0,
                            "ActiveConnection: Call back with active connection {0}",
                            _selectedConnection);
                        ActiveConnectionChanged(this,
                            new ActiveConnectionStateEventArgs { ActiveConnection = _selectedConnection });
                    }
                }
                catch (Exception ex)
                {
                    Source.TraceEvent(TraceEventType.Warning, 0,
                        "ActiveConnection: exception when running callback {0}",
                        ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// The public entry point for a mode request, since the Mode setter can only be reached
        /// from this class and its subclasses.
        /// </summary>
        public abstract void SetMode(ConnectivityMode connectivityMode);
    }
}
