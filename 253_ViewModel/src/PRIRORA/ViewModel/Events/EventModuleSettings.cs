using System.Diagnostics;
using System.Text;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// Base of the settings of an event module: the values every module's settings message carries,
    /// and the committer through which the subclasses send new settings. Local values change only
    /// through UpdateFromEventArgs, when the settings come back from the system.
    /// </summary>
    public abstract class EventModuleSettings : UIFramework.ViewModel
    {
        private int m_eventRoutingId;
        private int m_moduleRoutingId;
        private bool m_isEnabled;
        private bool m_state;
        private ModuleCreationType m_creationType;

        /// <summary>
        /// Set by the owner of the selected module; without it the subclasses drop new settings.
        /// </summary>
        protected ICommitsEventModuleSettings m_settingsCommitter;

        public int EventRoutingId
        {
            get { return m_eventRoutingId; }
            private set
            {
                if (m_eventRoutingId != value)
                {
                    m_eventRoutingId = value;
                    OnPropertyChanged("EventRoutingId");
                }
            }
        }

        public int ModuleRoutingId
        {
            get { return m_moduleRoutingId; }
            private set
            {
                if (m_moduleRoutingId != value)
                {
                    m_moduleRoutingId = value;
                    OnPropertyChanged("ModuleRoutingId");
                }
            }
        }

        public bool IsEnabled
        {
            get { return m_isEnabled; }
            private set
            {
                if (m_isEnabled != value)
                {
                    m_isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public bool State
        {
            get { return m_state; }
            private set
            {
                if (m_state != value)
                {
                    m_state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        public ModuleCreationType CreationType
        {
            get { return m_creationType; }
            private set
            {
                if (m_creationType != value)
                {
                    m_creationType = value;
                    OnPropertyChanged("CreationType");
                }
            }
        }

        public void SetModuleSettingsCommitter(ICommitsEventModuleSettings settingsCommitter)
        {
            m_settingsCommitter = settingsCommitter;
        }

        /// <summary>
        /// True when these settings can take the given settings message in place.
        /// </summary>
        public abstract bool IsCompatibleWithEventArgs(EventModuleSettingsValueEventArgs eventArgs);

        /// <summary>
        /// Takes the values every settings message carries; subclasses take their own after this.
        /// </summary>
        public virtual void UpdateFromEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }

            TraceEvent(TraceEventType.Verbose, 0, "Updating from {0}", eventArgs.SettingsClassName);
            EventRoutingId = eventArgs.EventRoutingId;
            ModuleRoutingId = eventArgs.ModuleRoutingId;
            IsEnabled = eventArgs.IsEnabled;
            State = eventArgs.State;
            CreationType = eventArgs.CreationType;
        }

        /// <remarks>
        /// Overridden by derived classes when needed.
        /// </remarks>
        public virtual void SendNewSettingsAfterDisabledChanged(bool eventModuleDisabled)
        {
        }

        protected abstract void TraceEvent(TraceEventType eventType, int id, string format, params object[] args);

        // Shortcut to build a common debug string.
        protected string BuildTraceString(string format)
        {
            StringBuilder infoString = new StringBuilder();
            infoString.Append(GetType().Name ?? "");
            infoString.Append($" ({EventRoutingId},{ModuleRoutingId}): ");
            infoString.Append(format);
            return infoString.ToString();
        }
    }
}
