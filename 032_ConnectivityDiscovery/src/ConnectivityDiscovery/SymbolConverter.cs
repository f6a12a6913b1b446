using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Base holding the connectivity mode and active-connection flag, raising an event whenever
    /// either is set.
    /// </summary>
    public abstract class SymbolConverter
    {
        private static SeverityTraceSource Source = new SeverityTraceSource("ConnectivitySetter", SourceLevels.Information, true, false);
        private ConnectivityMode _connectivityMode;
        private bool _selectedConnection;

        protected SymbolConverter(ConnectivityMode connectivityMode, bool selectedConnection)
        {
            _connectivityMode = connectivityMode;
            _selectedConnection = selectedConnection;

            // Registers this instance while still inside the base constructor, before the derived
            // constructor has run.
            Singleton<StreamStack>.Instance.ConnectIcon(this);
        }

        public class StreamLayout : EventArgs
        {
            private ConnectivityMode _connectivityMode;

            public StreamLayout()
            {
            }

            public ConnectivityMode ConnectivityMode
            {
                get { return _connectivityMode; }
                set { _connectivityMode = value; }
            }
        }

        public class BookmarkLayout : EventArgs
        {
            private bool _selectedConnection;

            public BookmarkLayout()
            {

            }

            public bool ActiveConnection
            {
                get { return _selectedConnection; }
                set { _selectedConnection = value; }
            }
        }

        #region Events

        public event EventHandler<StreamLayout> ModeChanged;
        public event EventHandler<BookmarkLayout> ActiveConnectionChanged;

        #endregion

        #region Summary
        /// <summary>
        /// Setting always raises ModeChanged, even if the value is unchanged; callers compare first
        /// when they need to.
        /// </summary>
        public ConnectivityMode InsertSymbol
        {
            get { return _connectivityMode; }
            // not programmatically accessible outside of this class or inheritance tree
            protected set
            {
                _connectivityMode = value;

                // Handler exceptions are logged as warnings and swallowed so a failing subscriber
                // cannot break the setter.
                try
                {
                    if (ModeChanged != null)
                    {
                        Source.TraceEvent(TraceEventType.Information, 0,
                            "Mode: Call back with connectivity mode {0}",
                            _connectivityMode);
                        ModeChanged(this,
                            new StreamLayout { ConnectivityMode = _connectivityMode });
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
        /// Same behaviour as InsertSymbol: every set notifies, and handler exceptions are only
        /// logged.
        /// </summary>
        public bool CheckMenuItem
        {
            get { return _selectedConnection; }
            // not programmatically accessible outside of this class or inheritance tree
            protected set
            {
                _selectedConnection = value;
                try
                {
                    if (ActiveConnectionChanged != null)
                    {
                        Source.TraceEvent(TraceEventType.Information, 0,
                            "ActiveConnection: Call back with active connection {0}",
                            _selectedConnection);
                        ActiveConnectionChanged(this,
                            new BookmarkLayout { ActiveConnection = _selectedConnection });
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
        /// Requests a change to the given connectivity mode.
        /// </summary>
        public abstract void AttachNode(ConnectivityMode connectivityMode);
    }
}
