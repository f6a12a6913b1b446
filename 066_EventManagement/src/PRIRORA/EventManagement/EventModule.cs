/*
 * Provides the abstract base for event modules, each with a unique id, an event routing id, its
 * own routing id, an enabled flag and at most one EventModuleHost. The generic subclass adds a
 * module type whose setter calls BuildHost, in which a subclass chooses a host and assigns it to
 * Host. The Host setter calls PrepareForDeletion on the outgoing host and Build on the incoming
 * one. Enabled and type changes raise their events only when the value actually differs.
 */
using System;

namespace PRIRORA.EventManagement
{
    public abstract class EventModule
    {
        #region Private Member Variables

        private readonly int m_uniqueId;
        private readonly int m_routingId;
        private readonly int m_eventRoutingId;
        private bool m_isEnabled;

        #endregion

        #region Protected Constructors

        protected EventModule(int uniqueId, int eventRoutingId, int moduleRoutingId, bool isEnabled)
        {
            m_uniqueId = uniqueId;
            m_eventRoutingId = eventRoutingId;
            m_routingId = moduleRoutingId;
            // Assigned through the property, so true flips the false default and raises
            // IsEnabledChanged during construction, before any handler can be attached. Passing
            // false raises nothing.
            IsEnabled = isEnabled;
        }

        #endregion

        #region Public Properties

        public int UniqueId => m_uniqueId;
        public int RoutingId => m_routingId;
        public int EventRoutingId => m_eventRoutingId;

        public bool IsEnabled
        {
            get { return m_isEnabled; }
            set
            {
                if (m_isEnabled != value)
                {
                    m_isEnabled = value;
                    OnIsEnabledChanged();
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler IsEnabledChanged;

        private void OnIsEnabledChanged()
        {
            // Handlers receive a BoolValueEventArgs carrying the new enabled state rather than
            // EventArgs.Empty.
            IsEnabledChanged?.Invoke(this, NetworkTypes.BoolValueEventArgs.GetBoolValueEventArgs(m_isEnabled));
        }

        #endregion

        #region Public Abstract methods

        public abstract void Destroy();
        
        #endregion

        #region Protected Properties

        private EventModuleHost m_host;

        public EventModuleHost Host
        {
            get { return m_host; }
            protected set
            {
                // The outgoing host is torn down before the new one is built, even when the same
                // object is assigned again. Assigning null only tears down the old host.
                if (m_host != null)
                {
                    m_host.PrepareForDeletion();
                }
                m_host = value;
                if (m_host != null)
                {
                    m_host.Build();
                }
            }
        }

        #endregion

        protected abstract void BuildHost();

        public abstract void InvokeTest(bool on);

        /// <summary>
        /// False when there is no host; otherwise the host decides.
        /// </summary>
        public bool IsRoutable => Host != null && Host.IsRoutable;
    }

    public abstract class EventModule<TModuleType> : EventModule
    {
        #region Private Properties And Variables

        private TModuleType m_type;

        #endregion

        protected abstract void TraceEvent(System.Diagnostics.TraceEventType eventType, int id, string format,
            params object[] args);


        #region Protected Constructors

        protected EventModule(int uniqueId, int eventRoutingId, int moduleRoutingId)
            : this(uniqueId, eventRoutingId, moduleRoutingId, true)
        { }

        protected EventModule(int uniqueId, int eventRoutingId, int moduleRoutingId, bool isEnabled)
            : base(uniqueId, eventRoutingId, moduleRoutingId, isEnabled)
        {
            // Runs the Type setter, so BuildHost executes inside the base constructor before any
            // derived constructor body has run. For a value-type TModuleType the value equals the
            // field's default, so TypeChanged is not raised.
            this.Type = default(TModuleType);
        }

        #endregion

        #region Public Properties

        public TModuleType Type
        {
            get { return m_type; }
            set
            {
                // BuildHost runs on every assignment, so assigning an unchanged type still
                // rebuilds the host. Only TypeChanged is gated on a real change.
                bool hasChanged = !m_type.Equals(value);
                m_type = value;
                BuildHost();
                if (hasChanged)
                {
                    OnTypeChanged();
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler TypeChanged;

        private void OnTypeChanged()
        {
            TypeChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Internal Methods

        protected string BuildTraceString(string format)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Prefixes the format with the concrete class name and unique id, for example
            // "EventSource (12): " for id 12. The result is still a format string for the caller's
            // args.
            sb.Append(string.Format("{0} ({1}): ", GetType().Name, UniqueId));
            sb.Append(format);

            return sb.ToString();
        }

        #endregion

    }
}
