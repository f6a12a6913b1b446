namespace EventManagement
{
    using System;
    using System.Diagnostics;
    using ProtoBuf;
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.TalbeVik.OutputActionLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Event source that fires when one output action of one cue fires. It takes over the action's
    /// DoFire delegate and chains to the delegate it replaced, so the action keeps its own
    /// behaviour while also pulsing this source.
    /// </summary>
    internal class CueOutputActionEventSourceHost : PRIRORA.EventManagement.EventSourceHost
    {
        protected PRIRORA.TalbeVik.OutputActionLib.OutputAction m_outputAction;
        /// <summary>
        /// The DoFire delegate found on the action before this source replaced it. It is captured
        /// when the hook is installed and cleared when Destroy removes the hook.
        /// </summary>
        private PRIRORA.TalbeVik.OutputActionLib.OutputAction.DoFireFn m_originalDoFire;

        /// <summary>
        /// Holds FireEvent in a field so real firings and test firings both go through one path.
        /// </summary>
        private readonly Action<int?> m_fireAction;
        protected int m_cueId;
        protected int m_outputActionNum;

        // Logger for this event source
        private static readonly PRIRORA.Severity.SeverityTraceSource s_logger =
            new PRIRORA.Severity.SeverityTraceSource("CueOutputActionEventSourceHost");

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="eventRoutingId">Routing identifier of this event source</param>
        /// <param name="parentRoutingId">Routing identifier of the parent</param>
        /// <param name="traceSource">Trace source for this instance</param>
        public CueOutputActionEventSourceHost(int eventRoutingId, int parentRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource) : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Cue 0 and action 0 mean no output action is selected. SetCueOutputAction with (0, 0)
            // returns early until other values are set.
            m_cueId = 0;
            m_outputActionNum = 0;
            m_fireAction = FireEvent;
        }

        /// <summary>
        ///     Logger name for tracing for this instance
        /// </summary>
        protected override string DebugTracableTypeName
        {
            get { return "CueOutputActionEventSourceHost"; }
        }

        /// <summary>
        ///     The id of the cue this source is listening to
        /// </summary>
        public int CueId
        {
            get { return m_cueId; }
        }

        /// <summary>
        ///     The id out the output action on the cue that this event source generates on receipt
        /// </summary>
        public int OutputActionNum
        {
            get { return m_outputActionNum; }
        }

        /// <summary>
        ///     The cue output action.
        ///     Will come from EventManager if it is available, otherwise there is no output action.
        /// </summary>
        protected OutputAction GetCueOutputAction()
        {
            // When no IO action provider is registered, Update leaves the source without a hook
            // and it never fires.
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
                return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(
                    m_cueId,
                    m_outputActionNum
                );
            return null;
        }

        /// <summary>
        ///     If it is currently rebuilding, update the internal state.
        /// </summary>
        protected override void Update()
        {
            // Destroy runs first so any hook on the previous action is removed before a new one is
            // installed.
            Destroy();

            base.Update();

            // Get the output action 
            m_outputAction = GetCueOutputAction();

            if (m_outputAction != null)
            {
                // Destroy has already put the original delegate back and cleared the captured one,
                // so this captures the delegate of the action found now.
                if (m_originalDoFire == null)
                    m_originalDoFire = m_outputAction.DoFire;

                // From this point every firing of the output action goes through this source
                // first.
                m_outputAction.DoFire = OnOutputActionFired;
            }
        }

        /// <summary>
        ///     Remove event handlers and cleanup
        /// </summary>
        public override void Destroy()
        {
            // Puts the captured delegate back and forgets the action and the delegate, so the next
            // Update captures the delegate of whichever action it finds.
            if (m_outputAction != null) m_outputAction.DoFire = m_originalDoFire;
            m_outputAction = null;
            m_originalDoFire = null;

            base.Destroy();
        }

        public override void InvokeTest(bool on)
        {
            // Test passes a null value, so the source pulses but the original action is not run.
            // An off test does nothing, because a pulse has no off state.
            if (on) m_fireAction(null);
        }

        /// <summary>
        ///     Thread entry point to pulse the event source
        /// </summary>
        private void ThreadCallback()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");

                // A pulse status carries no on/off value. It marks one firing.
                SetCurrentStatus(new EventStatusPulseValueEventArgs());
            }
            catch (Exception e)
            {
                s_logger.TraceEvent(TraceEventType.Error, 0, "ThreadCallback: Exception: {0}", e);

                // Exceptions are logged and swallowed unless the process is set to terminate on
                // unhandled exceptions.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                // Runs even after a failure, so the pooled thread does not keep this debug name.
                ThreadManager.ClearDebugName();
            }
        }

        private void OnOutputActionFired(int value)
        {
            m_fireAction(value);
        }

        private void FireEvent(int? value)
        {
            // The pulse runs on the thread pool, so the action's firing thread does not wait on
            // event handling. The order between the pulse and the original action is therefore not
            // fixed.
            System.Threading.Tasks.Task.Run(() => PulseSource());

            // The original action runs only for real firings, which carry a value. Test firings do
            // not run it.
            if (m_originalDoFire != null && value.HasValue) m_originalDoFire(value.Value);
        }

        /// <summary>
        ///     Sets the cue name and data key which the action must have in order to fire the event.
        /// </summary>
        /// <param name="cueId">The cue id.</param>
        /// <param name="outputActionNum">The output action number.</param>
        public void SetCueOutputAction(int cueId, int outputActionNum)
        {
            // Unchanged settings return early, so reconfiguring with the same values does not tear
            // down and rebuild the hook.
            if (m_cueId == cueId && m_outputActionNum == outputActionNum) return;

            // The hook is removed while the old cue id and action number are still set.
            Destroy();

            m_cueId = cueId;
            m_outputActionNum = outputActionNum;

            UpdateIfAllowed();
        }

        /// <summary>
        ///     Restore state from memento.
        /// </summary>
        /// <param name="memento">The memento.</param>
        /// <param name="owner">Event that owns this object</param>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);
            var cueMemento = memento as CueOutputActionEventSourceHostMemento;
            if (cueMemento != null) SetCueOutputAction(cueMemento.CueId, cueMemento.OutputActionNum);
        }

        /// <summary>
        ///     Configure from given event module settings
        /// </summary>
        /// <param name="args">Event module settings</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var settings = args as CueEventSourceSettingsValueEventArgs;
            if (settings != null) SetCueOutputAction(settings.CueUniqueId, settings.OutputActionIndex);
        }

        /// <summary>
        ///     Get save memento.
        /// </summary>
        /// <returns>The memento.</returns>
        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new CueOutputActionEventSourceHostMemento(
                m_eventRoutingId,
                m_parentRoutingId,
                m_cueId,
                m_outputActionNum,
                SourceStatusIsIgnored);
        }

        /// <summary>
        ///     Collate up configuration of this event into a command
        /// </summary>
        /// <returns>Network command</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId,
                m_parentRoutingId,
                IsEnabled,
                CurrentStatusBool,
                m_cueId,
                m_outputActionNum,
                SourceStatusIsIgnored);
        }

        /// <summary>
        ///     Collate up configuration of this event into a command for duplication
        /// </summary>
        /// <returns>Network command</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // The copy keeps the enable and status flags but carries cue 0 and action 0. A
            // duplicated event therefore does not listen to the same output action.
            return new CueEventSourceSettingsValueEventArgs(
                m_eventRoutingId,
                m_parentRoutingId,
                IsEnabled,
                CurrentStatusBool,
                0,
                0,
                SourceStatusIsIgnored);
        }

        private void PulseSource()
        {
            ThreadCallback();
        }

        /// <summary>
        /// Saved form of the cue id and action number. Protobuf member numbers 1 and 2 are part of
        /// the stored format and must not be renumbered.
        /// </summary>
        [ProtoContract]
        public class CueOutputActionEventSourceHostMemento : EventSourceHostMemento
        {
            #region Member variables

            [ProtoMember(1)] private readonly int m_cueId;

            [ProtoMember(2)] private readonly int m_outputActionNum;

            #endregion

            #region Construction

            // Default constructor for deserialization
            public CueOutputActionEventSourceHostMemento()
            {
            }

            public CueOutputActionEventSourceHostMemento(
                int eventRoutingId,
                int parentRoutingId,
                int cueId,
                int outputActionNum,
                bool sourceStatusIsIgnored) :
                base(
                    eventRoutingId,
                    parentRoutingId,
                    sourceStatusIsIgnored)
            {
                m_cueId = cueId;
                m_outputActionNum = outputActionNum;
            }

            #endregion

            public int CueId
            {
                get { return m_cueId; }
            }

            public int OutputActionNum
            {
                get { return m_outputActionNum; }
            }
        }
    }
}
