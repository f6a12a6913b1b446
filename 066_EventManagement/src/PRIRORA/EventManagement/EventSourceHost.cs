/*
 * Base for source hosts. The status setter's OnStatusChanged does not notify subscribers directly;
 * it checks the change rate and signals a single background worker thread, which it creates on
 * demand. The worker raises StatusChanged with the latest status inside
 * Begin/EndSourceStatusChange, resets a pulse status to false, and exits after five idle
 * one-second waits or once deletion is prepared. A source whose change count exceeds 50, after a
 * decay of 50 per second, is throttled: a warning goes to the status bar and the worker sleeps 250
 * ms after each delivery. Throttling lifts when consecutive changes are more than a second apart.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using StatusBar = PRIRORA.StatusBarLib.StatusBar;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    /// <summary>
    /// Base class for Event Sources functionality.
    /// </summary>
    public abstract class EventSourceHost : EventModuleHost
    {
        /// <summary>
        /// Base class for storing memento for <see cref="EventSource"/>.
        /// <para />
        /// This object contains:
        /// 1) <see cref="EventModuleHostMemento.m_eventRoutingId"/> For <see cref="Event"/> the host belongs to.
        /// 2) <see cref="EventModuleHostMemento.m_parentRoutingId"/> For the <see cref="EventSource"/> the host belongs to.
        /// </summary>
        [ProtoBuf.ProtoContract]
        [ProtoBuf.ProtoInclude(100, typeof(global::EventManagement.DiskScopeDriveConverter.IconInvokerDriveConverter))]
        [ProtoBuf.ProtoInclude(101, typeof(global::EventManagement.DriveDictionaryDriveConverter.TemplateEditorDriveConverter))]
        [ProtoBuf.ProtoInclude(102, typeof(global::EventManagement.ReferenceDictionaryDriveConverter.MenuItemEventArgsDriveConverter))]
        [ProtoBuf.ProtoInclude(103, typeof(global::EventManagement.ResourceInfoDriveConverter.ActivatorSettingsDriveConverter))]
        [ProtoBuf.ProtoInclude(104, typeof(global::EventManagement.ControlEditorDriveConverter.PageTokenDriveConverter))]
        [ProtoBuf.ProtoInclude(105, typeof(FaderStartEventSourceHost.SolutionFactoryDriveConverter))]
        [ProtoBuf.ProtoInclude(106, typeof(PRIRORA.EventManagement.Hosts.SourceHosts.PathControlEventSourceHost.PathControlEventSourceHostMemento))]
        [ProtoBuf.ProtoInclude(107, typeof(DiskOptionsDriveConverter.ActivityResolverDriveConverter))]
        public abstract class EventSourceHostMemento : EventModuleHostMemento
        {
            /// <summary>
            /// Tags 1 to 3 identify the three flags in stored mementos.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            private readonly bool m_sourceStatusIsIgnored;

            [ProtoBuf.ProtoMember(2)]
            private readonly bool m_sourceIsEventTally;

            [ProtoBuf.ProtoMember(3)]
            private readonly bool m_switchFollowsEventTally;

            public bool SourceStatusIsIgnored
            {
                get
                {
                    return m_sourceStatusIsIgnored;
                }
            }

            public bool SourceIsEventTally
            {
                get
                {
                    return m_sourceIsEventTally;
                }
            }

            public bool SwitchFollowsEventTally
            {
                get
                {
                    return m_switchFollowsEventTally;
                }
            }

            protected EventSourceHostMemento() { }

            /// <summary>
            /// Each flag defaults to false when the caller omits it.
            /// </summary>
            protected EventSourceHostMemento(int eventRoutingId, int moduleRoutingId, bool sourceStatusIsIgnored = false, bool sourceIsEventTally = false, bool switchFollowsEventTally = false)
                : base(eventRoutingId, moduleRoutingId)
            {
                m_sourceStatusIsIgnored = sourceStatusIsIgnored;
                m_sourceIsEventTally = sourceIsEventTally;
                m_switchFollowsEventTally = switchFollowsEventTally;
            }
        };

        private bool m_sourceStatusIsIgnored;

        private bool m_sourceIsEventTally;

        private bool m_switchFollowsEventTally;

        /// <summary>
        /// The count must exceed this value, reaching 51, before throttling starts.
        /// </summary>
        private const int MaxStatusChangeCount = 50;

        /// <summary>
        /// At 50 per second, one unit of count decays every 20 ms.
        /// </summary>
        private const int StatusChangeDecayPerSecond = 50;

        /// <summary>
        /// Combined with the idle limit of five in the worker, this timeout lets an idle worker
        /// live for about five seconds.
        /// </summary>
        private const int StatusThreadWaitMilliseconds = 1000;

        /// <summary>
        /// This is the running change count. It is changed only under m_rateLock and is clamped so
        /// it never falls below zero.
        /// </summary>
        private int m_statusChangeCount = 0;

        private bool m_isThrottled;

        /// <summary>
        /// Starting at zero makes the first elapsed time the whole tick count, so the first check
        /// decays the count back to zero.
        /// </summary>
        private ulong m_lastDecayTick;

        private ulong m_lastStatusChangeTick;

        /// <summary>
        /// This field is non-null while a worker thread exists. It is set and cleared only under
        /// m_threadLock.
        /// </summary>
        private Thread m_statusChangedThread;

        private readonly object m_rateLock = new object();

        /// <summary>
        /// An auto-reset event collapses several signals raised before the worker wakes into a
        /// single wake-up.
        /// </summary>
        private readonly AutoResetEvent m_statusChangedSignal = new AutoResetEvent(false);

        private bool m_isBeingDeleted;
        
        private readonly object m_threadLock = new object();

        protected EventSourceHost(int eventRoutingId, int sourceRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, sourceRoutingId, traceSource)
        {
            SourceStatusIsIgnored = false;
            SourceIsEventTally = false;
            SwitchFollowsEventTally = false;
        }

        public bool SourceStatusIsIgnored
        {
            get
            {
                return m_sourceStatusIsIgnored;
            }
            private set
            {
                // The change event is raised only on a real change, so the constructor's initial
                // false assignment raises nothing.
                if (m_sourceStatusIsIgnored != value)
                {
                    m_sourceStatusIsIgnored = value;
                    OnSourceStatusIgnoredChanged();
                }
            }
        }

        public event EventHandler SourceStatusIgnoredChanged;

        protected virtual void OnSourceStatusIgnoredChanged()
        {
            SourceStatusIgnoredChanged?.Invoke(this, BoolValueEventArgs.GetBoolValueEventArgs(m_sourceStatusIsIgnored));
        }

        public bool SourceIsEventTally
        {
            get
            {
                return m_sourceIsEventTally;
            }
            set
            {
                m_sourceIsEventTally = value;
            }
        }

        public bool SwitchFollowsEventTally
        {
            get
            {
                return m_switchFollowsEventTally;
            }
            set
            {
                m_switchFollowsEventTally = value;
            }
        }

        protected override bool IsEnabled
        {
            get
            {
                // This returns false when the manager, the Event or the source entry cannot be
                // found.
                return Singleton<EventManager>.Instance?.FindEventByRoutingId(m_eventRoutingId)?.FindEventSourceByRoutingId(m_parentRoutingId)?.IsEnabled ?? false;
            }
        }

        public override void PrepareForDeletion()
        {
            // The flag is set before Destroy runs so the worker exits at its next loop check
            // instead of waiting out its idle limit.
            m_isBeingDeleted = true;
            base.PrepareForDeletion();
        }

        private void GetEventAndSourceNames(out string eventName, out string sourceIndex)
        {
            var _Event = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);
            var index = _Event.FindEventSourceIndexByRoutingId(m_parentRoutingId);
            eventName = _Event.Name;
            // The source index is shown 1-based, so index 0 becomes "1". A source that is not
            // found shows as "-".
            sourceIndex = index.HasValue ? (index.Value + 1).ToString() : "-";
        }

        private void CheckStatusChangeRate()
        {
            var now = EnvironmentEx.TickCount64;
            if (!m_isThrottled)
            {
                lock (m_rateLock)
                {
                    m_statusChangeCount++;
                    // Worked example: 500 ms since the last decay gives 500*50/1000 = 25 units off
                    // the count. A 10 ms gap gives 0.5, which truncates to 0.
                    int decay = (int)(((double)(now - m_lastDecayTick) * StatusChangeDecayPerSecond) / 1000);
                    if (decay < 0)
                    {
                        // An elapsed time too large for int can come out of the cast negative, and
                        // a wrapped ulong difference does the same. Both are then treated as a
                        // full decay.
                        decay = int.MaxValue;
                    }
                    // The decay tick moves only when at least one unit has decayed, so short gaps
                    // accumulate. Two 10 ms gaps add up to 20 ms and decay 1.
                    if (decay > 0)
                    {
                        m_statusChangeCount -= decay;
                        m_lastDecayTick = now;
                    }
                    m_statusChangeCount = Math.Max(m_statusChangeCount, 0);
                }
                // For example, a change every 10 ms adds about 100 per second against a decay of
                // 50, so the count passes 50 after roughly one second.
                if (m_statusChangeCount > MaxStatusChangeCount)
                {
                    m_isThrottled = true;
                    GetEventAndSourceNames(out string eventName, out string sourceIndex);
                    StatusBar.SendMessage(new WarningMsgEventArgs("Event \"" + eventName + "\", Source " + sourceIndex + " firing too often and now being restricted."));
                    TraceEvent(TraceEventType.Information, 0, "CheckStatusChangeRate throttling input from source {0} for Event {1} as it's firing too often.", new object[] { sourceIndex, eventName });
                }
            }
            else if ((now - m_lastStatusChangeTick) > 1000)
            {
                // Only a change arriving more than 1000 ms after the previous one lifts
                // throttling. The count is not touched while throttled, so the next check decays
                // it by the whole time since its last decay.
                m_isThrottled = false;
                GetEventAndSourceNames(out string eventName, out string sourceIndex);
                TraceEvent(TraceEventType.Information, 0, "CheckStatusChangeRate cancelled throttling of source {0} for Event {1}.", new object[] { sourceIndex, eventName });
            }
            // This tick is updated on every call, throttled or not, so a steady stream of changes
            // less than a second apart keeps throttling on.
            m_lastStatusChangeTick = now;
        }

        /// <summary>
        /// This runs on the caller's thread, inside the status setter. It only queues delivery to
        /// the worker.
        /// </summary>
        protected sealed override void OnStatusChanged(EventArgs status)
        {
            CheckStatusChangeRate();
            bool startNewThread = false;
            // Creating the thread and setting the signal both happen under m_threadLock, which
            // pairs with the worker's exit check. A signal set here is either seen by a running
            // worker, or it finds the field cleared and starts a new thread.
            lock (m_threadLock)
            {
                if (m_statusChangedThread == null)
                {
                    m_statusChangedThread = new Thread(SourceStatusChangedThread)
                    {
                        IsBackground = true,
                        Name = "EventSourceHost Source Status Changed Thread"
                    };
                    ThreadManager.Add(m_statusChangedThread);
                    startNewThread = true;
                }
                m_statusChangedSignal.Set();
            }
            if (startNewThread)
            {
                m_statusChangedThread.Start();
            }
        }

        private void SourceStatusChangedThread()
        {
            ThreadManager.Add();
            uint idleCount = 0;
            bool finished = false;
            while (!finished)
            {
                try
                {
                    // A true result consumes the signal, so another change must set it again
                    // before the next delivery.
                    if (m_statusChangedSignal.WaitOne(StatusThreadWaitMilliseconds))
                    {
                        // BeginSourceStatusChange and EndSourceStatusChange bracket the notification, as in the
                        // status setter.
                        Singleton<EventManager>.Instance.BeginSourceStatusChange();
                        // The status is read when the change is delivered, not when it happened.
                        // If true and then false are set before the worker wakes, subscribers may
                        // see only false.
                        base.OnStatusChanged(CurrentStatus);
                        if (CurrentStatus is EventStatusPulseValueEventArgs)
                        {
                            // Resetting a pulse goes back through the status setter, which signals
                            // the worker again. Subscribers therefore get a second delivery with
                            // false.
                            SetCurrentStatus(BoolValueEventArgs.False);
                        }
                        Singleton<EventManager>.Instance.EndSourceStatusChange();
                        if (m_isThrottled)
                        {
                            // While throttled, this sleep caps deliveries at about four per
                            // second.
                            Thread.Sleep(250);
                        }
                        idleCount = 0;
                    }
                    else
                    {
                        idleCount++;
                    }
                }
                catch (Exception e)
                {
                    // Handler exceptions are traced and the loop carries on, so one failing
                    // subscriber does not stop the worker.
                    TraceEvent(TraceEventType.Error, 0, "Exception thrown in SourceStatusChangedThread: {0}", e);
                }
                lock (m_threadLock)
                {
                    // WaitOne(0) takes a signal that is still pending. If it returns true, the
                    // branch below sets the signal again so the change is delivered on the next
                    // pass.
                    if (m_isBeingDeleted || (idleCount >= 5 && !m_statusChangedSignal.WaitOne(0)))
                    {
                        finished = true;
                        // Clearing the field under the lock lets the next OnStatusChanged create a
                        // fresh worker.
                        m_statusChangedThread = null;
                    }
                    else if (idleCount >= 5)
                    {
                        m_statusChangedSignal.Set();
                    }
                }
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            EventSourceSettingsValueEventArgs eventSourceSettings = args as EventSourceSettingsValueEventArgs;
            if (eventSourceSettings != null)
            {
                // Going through the setter raises SourceStatusIgnoredChanged only when the value
                // actually differs.
                SetSourceStatusIsIgnored(eventSourceSettings.SourceStatusIsIgnored);
                SourceIsEventTally = eventSourceSettings.SourceIsEventTally;
                SwitchFollowsEventTally = eventSourceSettings.SwitchFollowsEventTally;
                // Args that are not source settings are ignored. The enabled flag is stored on the
                // EventSource object, which IsEnabled reads.
                var item = Singleton<EventManager>.Instance?.FindEventByRoutingId(m_eventRoutingId)?.FindEventSourceByRoutingId(m_parentRoutingId);
                if (item != null)
                    item.IsEnabled = eventSourceSettings.IsEnabled;
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            // Unlike ConfigureFromEventArgs, a memento leaves the enabled state untouched. A
            // memento of any other type changes nothing.
            var eventSourceHostMemento = memento as EventSourceHostMemento;
            if (eventSourceHostMemento != null)
            {
                SourceStatusIsIgnored = eventSourceHostMemento.SourceStatusIsIgnored;
                SourceIsEventTally = eventSourceHostMemento.SourceIsEventTally;
                SwitchFollowsEventTally = eventSourceHostMemento.SwitchFollowsEventTally;
            }
        }

        public void SetSourceStatusIsIgnored(bool statusIsIgnored)
        {
            SourceStatusIsIgnored = statusIsIgnored;
        }

        /// <summary>
        /// Source hosts send no display request after a status change.
        /// </summary>
        protected override void RequestStateDisplay()
        {

        }
    }
}
