using System;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using ProtoBuf;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    /// <summary>
    /// Event source that hooks the DoFire delegate of one cue output action. Each time that action
    /// runs, it sends a pulse status and then calls the action's original handler.
    /// </summary>
    internal class LineResolverEditorSerializer : EventSourceHost
    {
        protected int valuesPosition;
        protected int uriCache;
        protected OutputAction queryHeader;
        /// <summary>
        /// Captured once per hook and cleared by Destroy, so a rebuild never saves this host's own
        /// handler as the "original". Saving it would make the handler call itself endlessly.
        /// </summary>
        private OutputAction.DoFireFn _originalDoFire;
        private readonly Action<int?> _fireHandler;

        /// <summary>
        /// EventSourceHost constructor.
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="eventId">The Id of the Event's to which this module belongs</param>
        /// <param name="debugSource"/>
        public LineResolverEditorSerializer(int parentId, int eventId, SeverityTraceSource debugSource)
            : base(parentId, eventId, debugSource)
        {
            valuesPosition = 0;
            uriCache = 0;
            // Held as a delegate so both the real output-action path and InvokeTest go through the
            // same handler.
            _fireHandler = HandleFire;
        }

        #region Debug Tracing
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("CueOutputActionEventSourceHost");

        protected override string DebugTracableTypeName
        {
            get
            {
                return "CueOutputActionEventSourceHost";
            }
        }
        #endregion

        
        public int ReplaceCondition
        {
            get
            {
                return valuesPosition;
            }
        }

        public int CleanSolution
        {
            get
            {
                return uriCache;
            }
        }

        protected OutputAction TestAction()
        {
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                // Looks up by cue unique id and output-action index. The result is null when no
                // provider exists or nothing matches, and then Build hooks nothing.
                return Singleton<EventManager>.Instance.IOActionProvider.FindOutputAction(valuesPosition, uriCache);
            }
            
            return null;
        }

        /// <summary>
        /// Initalizes the local resources needed by an EventSource
        /// </summary>
        public override void Build()
        {
            // Destroy restores the previous action's DoFire before a new action is looked up and
            // hooked.
            Destroy();

            base.Build();

            queryHeader = TestAction();

            if (queryHeader != null)
            {
                // _originalDoFire is cleared by Destroy, so each hooked action chains to its own
                // handler.
                if (_originalDoFire == null)
                {
                    _originalDoFire = queryHeader.DoFire;
                }

                queryHeader.DoFire = OnOutputActionFired;
            }
        }

        /// <summary>
        /// Destroys the local resources used by <see cref="Build"/>
        /// </summary>
        public override void Destroy()
        {
            if (queryHeader != null)
            {
                // Puts back the handler that was captured. This only works while Build has set
                // queryHeader.
                queryHeader.DoFire = _originalDoFire;
                _originalDoFire = null;
                queryHeader = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Immediately invokes a status signal which is true if <paramref name="on"/> is true and false otherwise.
        /// </summary>
        /// <param name="on"></param>
        public override void InvokeTest(bool on)
        {
            // Passing false does nothing, because a pulse has no off state. A null value fires the
            // pulse without calling the original action.
            if (on)
            {
                _fireHandler(null);
            }
        }

        /// <summary>
        /// Sets a pulse status; runs on a background task
        /// </summary>
        private void SignalPulse()
        {
            // Runs on a worker task. Exceptions are logged and rethrown only when the process is
            // set to end on unhandled exceptions.
            try
            {
                ThreadManager.AddAndSetDebugName("CueOutputActionEventSourceHost");

                SetCurrentStatus(new EventStatusPulseValueEventArgs());
            }
            catch (Exception ex)
            {
                s_traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ThreadCallback: Exception: {0}", ex);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void OnOutputActionFired(int value)
        {
            _fireHandler(value);
        }

        private void HandleFire(int? value)
        {
            // The pulse is queued and not awaited, so the original action runs at once and can
            // finish before the status is set.
            System.Threading.Tasks.Task.Run(PulseCallback);

            // The original handler is called only when a real value arrived from the action. Test
            // fires pass null and skip it.
            if (_originalDoFire != null && value.HasValue)
            {
                _originalDoFire(value.Value);
            }
        }

        /// <summary>
        /// Rebuilds the Module for the given cue and output action if they have changed
        /// </summary>
        /// <param name="cueUniqueId"></param>
        /// <param name="outputActionIndex"></param>
        public void BuildDrive(int cueUniqueId, int outputActionIndex)
        {
            // Rebuilds only when the cue or the action index changes. Equal values keep the
            // current hook, so reconfiguring with the same values doesn't rehook.
            if (valuesPosition != cueUniqueId || uriCache != outputActionIndex)
            {
                Destroy();

                valuesPosition = cueUniqueId;
                uriCache = outputActionIndex;

                Build();
            }
        }


        /// <summary>
        /// Build the module according to a serialized set of data.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            var cueMemento = memento as AssistantCollectionEditorSerializer;

            if (cueMemento != null)
            {
                BuildDrive(cueMemento.SplitOptions, cueMemento.CopyReference);
            }
        }

        /// <summary>
        /// Build the module according to <see cref="EventModuleSettingsValueEventArgs"/>.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            var settingsValueEventArgs = args as CueEventSourceSettingsValueEventArgs;

            if (settingsValueEventArgs != null)
            {
                BuildDrive(settingsValueEventArgs.CueUniqueId, settingsValueEventArgs.OutputActionIndex);
            }
        }

        /// <summary>
        /// Creates a serializable memento of the Module
        /// </summary>
        /// <returns></returns>
        public override EventModuleHostMemento CreateMemento()
        {
            return new AssistantCollectionEditorSerializer(m_eventRoutingId, m_parentRoutingId, valuesPosition, uriCache, SourceStatusIsIgnored);
        }

        /// <summary>
        /// Collate the settings from the EventModuleHost into an EventModuleSettingsValueEventArgs
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool,
                            valuesPosition, uriCache, SourceStatusIsIgnored);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Duplicates get 0 for both the cue and the action index, so a copied event is not
            // bound to the same output action.
            return new CueEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool,
                            0, 0, SourceStatusIsIgnored);
        }

        private void PulseCallback()
        {
            SignalPulse();
        }

        /// <summary>
        /// Serializable memento containing all fields which need to be stored / transferred
        /// for a CueOutputActionEventSourceHost
        /// </summary>
        [ProtoContract]
        public class AssistantCollectionEditorSerializer : EventSourceHostMemento
        {
            /// <summary>
            /// The unique Id of the Cue given to the CueOutputActionEventSourceHost
            /// </summary>
            [ProtoMember(1)]
            private readonly int _cueUniqueId;

            /// <summary>
            /// The index of the output action in the Cue
            /// </summary>
            [ProtoMember(2)]
            private readonly int _outputActionIndex;

            /// <summary>
            /// This parameterless constructor is required for protobuf-net deserialization. Field
            /// numbers 1 and 2 below must stay stable.
            /// </summary>
            public AssistantCollectionEditorSerializer()
            {
            }

            /// <summary>
            /// AssistantCollectionEditorSerializer constructor.
            /// </summary>
            /// <param name="eventRoutingId"></param>
            /// <param name="parentRoutingId"></param>
            /// <param name="cueUniqueId">The unique Id of the Cue</param>
            /// <param name="outputActionIndex">The index of the output action in the Cue</param>
            /// <param name="sourceStatusIsIgnored"></param>
            public AssistantCollectionEditorSerializer(int eventRoutingId, int parentRoutingId, int cueUniqueId, int outputActionIndex, bool sourceStatusIsIgnored)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, false)
            {
                _cueUniqueId = cueUniqueId;
                _outputActionIndex = outputActionIndex;
            }

            /// <summary>
            /// The unique Id of the Cue given to the CueOutputActionEventSourceHost
            /// </summary>
            public int SplitOptions
            {
                get
                {
                    return _cueUniqueId;
                }
            }

            public int CopyReference
            {
                get
                {
                    return _outputActionIndex;
                }
            }
        }
    }
}
