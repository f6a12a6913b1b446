/*
 * Builds and holds the settings shared by every event source module. BuildFromEventArgs turns the
 * class name carried in the event args into an instance of a type in this assembly and namespace,
 * then fills it through UpdateFromEventArgs. That update copies three flags from the args; each
 * flag's setter acts only when the value really changes and then raises PropertyChanged. Two of
 * the flags also raise their own events, which use lock-free add and remove accessors. Derived
 * classes override the empty SendNewSettings hooks to commit changes, and all instances log
 * through one static trace source.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.Severity;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// <para>Contains the global settings that need to be written to or received from the routing subsystem
    /// for <see cref="EventModuleSettings"/>.</para>
    /// <para>This class must be overridden by event modules to create more specific settings.</para>
    /// </summary>
    public abstract class EventSourceSettings : EventModuleSettings
    {
        /// <summary>
        /// Creates an EventModuleSettings object based on the kind of EventModuleSettingsValueEventArgs
        /// whose data is provided to the method.
        /// </summary>
        public static EventSourceSettings BuildFromEventArgs(EventSourceSettingsValueEventArgs eventArgs)
        {
            // The full type name is this namespace plus the class name from the args, so
            // "CueEventSourceSettings" becomes "PRIRORA.ViewModel.Events.CueEventSourceSettings";
            // only types in this assembly can be built.
            Assembly assembly = typeof(EventSourceSettings).Assembly;
            string nameSpace = typeof(EventSourceSettings).Namespace;
            EventSourceSettings settings = null;
            if (eventArgs != null)
            {
                try
                {
                    // CreateInstance returns null for an unknown name, and "as" gives null for a
                    // type that is not an EventSourceSettings, so both cases end with a null
                    // result rather than an exception.
                    settings = assembly.CreateInstance(nameSpace + "." + eventArgs.SettingsClassName) as EventSourceSettings;
                }
                catch (Exception ex)
                {
                    // Failures inside construction, such as a missing public parameterless
                    // constructor or a throwing constructor, are logged as warnings and also end
                    // with null.
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "Could not build settings class {0}: {1}",
                        eventArgs.SettingsClassName, ex);
                    settings = null;
                }
            }
            // Null event args or a failed build skip the update, and the caller receives null.
            if (settings != null)
            {
                settings.UpdateFromEventArgs(eventArgs);
            }
            return settings;
        }

        /// <summary>
        /// Returns <c>true</c> if the event module triggers when the source turns off.
        /// </summary>
        public bool SourceStatusIsIgnored
        {
            get { return m_sourceStatusIsIgnored; }
            set
            {
                // The equality guard keeps repeated updates with the same value from raising
                // events; the dedicated event fires before PropertyChanged.
                if (m_sourceStatusIsIgnored != value)
                {
                    m_sourceStatusIsIgnored = value;
                    OnSourceStatusIsIgnoredChanged();
                    OnPropertyChanged("SourceStatusIsIgnored");
                }
            }
        }
        private bool m_sourceStatusIsIgnored;

        /// <summary>
        /// Fires when <see cref="SourceStatusIsIgnored"/> changes.
        /// </summary>
        public event EventHandler SourceStatusIsIgnoredChanged
        {
            add
            {
                // Delegates are immutable, so this reads the current list, builds a combined copy,
                // and swaps it in only if the field still holds what was read.
                EventHandler oldHandler = m_sourceStatusIsIgnoredChanged;
                EventHandler assumedValue;
                do {
                    assumedValue = oldHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Combine(assumedValue, value);
                    // CompareExchange returns the value it found; if another thread changed the
                    // field since the read, that value becomes the new starting point and the loop
                    // retries.
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref m_sourceStatusIsIgnoredChanged, newHandler, assumedValue);
                } while (oldHandler != assumedValue);
            }

            remove
            {
                EventHandler oldHandler = m_sourceStatusIsIgnoredChanged;
                EventHandler assumedValue;
                do {
                    assumedValue = oldHandler;
                    // Removal uses the same retry loop; Delegate.Remove leaves the list unchanged
                    // when the handler is not in it.
                    EventHandler newHandler = (EventHandler) Delegate.Remove(assumedValue, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref m_sourceStatusIsIgnoredChanged, newHandler, assumedValue);
                } while (oldHandler != assumedValue);
            }
        }
        private EventHandler m_sourceStatusIsIgnoredChanged;
        private void OnSourceStatusIsIgnoredChanged()
        {
            // Handlers are raised with EventArgs.Empty only when at least one is subscribed.
            if (m_sourceStatusIsIgnoredChanged != null)
            {
                m_sourceStatusIsIgnoredChanged(this, EventArgs.Empty);
            }
        }

        /// <remarks>
        /// Set by subclasses.
        /// </remarks>
        public bool SourceIsEventTally
        {
            get
            {
                return m_sourceIsEventTally;
            }
            // Because the setter is private, only UpdateFromEventArgs in this class assigns this
            // flag.
            private set
            {
                if (m_sourceIsEventTally != value)
                {
                    m_sourceIsEventTally = value;
                    OnSourceIsEventTallyChanged();
                    this.OnPropertyChanged("SourceIsEventTally");
                }
            }
        }
        private bool m_sourceIsEventTally;

        public event EventHandler SourceIsEventTallyChanged
        {
            add
            {
                EventHandler oldHandler = m_sourceIsEventTallyChanged;
                EventHandler assumedValue;
                do
                {
                    assumedValue = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(assumedValue, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref m_sourceIsEventTallyChanged, newHandler, assumedValue);
                }
                while (oldHandler != assumedValue);
            }

            remove
            {
                EventHandler oldHandler = m_sourceIsEventTallyChanged;
                EventHandler assumedValue;
                do
                {
                    assumedValue = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(assumedValue, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref m_sourceIsEventTallyChanged, newHandler, assumedValue);
                } while (oldHandler != assumedValue);
            }
        }
        private EventHandler m_sourceIsEventTallyChanged;

        private void OnSourceIsEventTallyChanged()
        {
            if (m_sourceIsEventTallyChanged != null)
            {
                m_sourceIsEventTallyChanged(this, EventArgs.Empty);
            }
        }

        /// <remarks>
        /// Set by subclasses.
        /// </remarks>
        public bool SwitchFollowsEventTally
        {
            get
            {
                return m_switchFollowsEventTally;
            }
            // Derived classes may assign this flag directly; unlike the other two flags it raises
            // only PropertyChanged and has no dedicated event.
            protected set
            {
                if (m_switchFollowsEventTally != value)
                {
                    m_switchFollowsEventTally = value;
                    this.OnPropertyChanged("SwitchFollowsEventTally");
                }
            }
        }
        private bool m_switchFollowsEventTally;

        /// <summary>
        /// This requires the receipt of the proper history settings. Incorrect settings will be ignored.
        /// </summary>
        public override void UpdateFromEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            // The base update runs first and runs even when the args are of the wrong kind, so
            // only the three flags below stay unchanged in that case.
            base.UpdateFromEventArgs(eventArgs);

            EventSourceSettingsValueEventArgs newEventArgs = eventArgs as EventSourceSettingsValueEventArgs;
            if (newEventArgs != null)
            {
                // Each assignment goes through its setter, so only flags whose values differ raise
                // notifications.
                SourceStatusIsIgnored = newEventArgs.SourceStatusIsIgnored;
                SourceIsEventTally = newEventArgs.SourceIsEventTally;
                SwitchFollowsEventTally = newEventArgs.SwitchFollowsEventTally;
            }
            else
            {
                // Args that are not EventSourceSettingsValueEventArgs are rejected here with a
                // warning.
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Invalid Event Module Settings received. Settings have not been changed from their current state.");
            }
        }

        /// <remarks>
        /// Overridden by derived classes when needed.
        /// </remarks>
        public virtual void SendNewSettingsAfterSourceStatusIsIgnoredChanged(bool eventIgnoresSourceStatus)
        {
        }

        /// <remarks>
        /// Overridden by derived classes when needed.
        /// </remarks>
        public virtual void SendNewSettingsAfterSwitchFollowsEventTallyChanged(bool switchFollowsEventTally)
        {
        }

        /// <summary>
        /// One trace source serves every instance and, at the Warning level, lets through only
        /// warnings and more severe events.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventManagerVM.EventSourceSettings", SourceLevels.Warning);

        protected override void TraceEvent(TraceEventType eventType, int id, string format, params object[] args)
        {
            // Checking the switch first means that filtered-out events never have their format
            // string rebuilt.
            if (s_trace.Switch.ShouldTrace(eventType))
            {
                s_trace.TraceEvent(eventType, id, BuildTraceString(format), args);
            }
        }
    }
}
