/*
 * Drives an event's on/off status from the LED display of one logic function, or of every regular
 * of that function when regulars are ignored. Build creates an event assigner control for each
 * target, subscribes to its display changes and assigns it to the logic function. The change
 * handler tracks which controls currently show an LED that is not off, and reports true while any
 * do. Destroy unsubscribes and prepares each control for destruction, then empties both lists
 * under the same lock used by Build and the handler. Both configure methods store the function id,
 * display name and ignore flag and then call Build.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// This Event Source Host is used to create events based on the state of a logic element.
    /// </summary>
    internal class FunctionEventSourceHost : EventSourceHost
    {
        protected NetworkFunctionId _LogicFunctionId;
        protected string _DisplayName;
        /// <summary>
        /// When true, Build attaches one control per regular of the function's regularity instead
        /// of just the configured regular.
        /// </summary>
        protected bool _IgnoreRegular;

        /// <summary>
        /// Guards _EventAssignerControls and _changedEventControls, which Build, Destroy and the
        /// display-change handler all touch.
        /// </summary>
        private object _sync = new object();
        protected List<EventAssignerControl> _EventAssignerControls = new List<EventAssignerControl>();
        private const string DEBUG_TRACABLE_TYPE_NAME = "FunctionEventSourceHost";

        public FunctionEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource tracer) :
            base(eventRoutingId, parentRoutingId, tracer)
        {
        }

        protected override string DebugTracableTypeName => FunctionEventSourceHost.DEBUG_TRACABLE_TYPE_NAME;

        public override void Build()
        {
            Destroy();
            base.Build();

            lock (_sync)
            {
                // No controls are created unless the function id is set and both its regularity
                // and location differ from their default values, so such an event changes status
                // only through InvokeTest.
                if (_LogicFunctionId != null && _LogicFunctionId.Regularity != default(AssignerRegularity) && _LogicFunctionId.Location != default(AssignerFunctionLocation))
                {
                    var myRegular = _LogicFunctionId.Regular;
                    foreach (var colorbutton in _IgnoreRegular ? AssignerRegularityHelper.AllRegulars(_LogicFunctionId.Regularity) : new[] { myRegular })
                    {
                        NetworkFunctionId targetLogic = _IgnoreRegular
                            ? new NetworkFunctionId(_LogicFunctionId.Name, _LogicFunctionId.Regularity, colorbutton, _LogicFunctionId.Index, _LogicFunctionId.Location)
                            : _LogicFunctionId;
                        // The control id's name is the type name followed by the regular, which
                        // keeps the ids of the controls made in one Build distinct from each
                        // other.
                        var eventId = new ControlId(FunctionEventSourceHost.DEBUG_TRACABLE_TYPE_NAME + colorbutton, AssignerRegularity.EventAssigner, 
                            m_eventRoutingId, m_parentRoutingId);
                        EventAssignerControl eac = new EventAssignerControl(eventId);
                        eac.DisplayChanged += _OnChangedLededitcontrol;
                        Assigner.TheAssigner.AssignById(eac, targetLogic, _LogicFunctionId.Location);
                        _EventAssignerControls.Add(eac);
                    }
                }
            }
        }

        public override void Destroy()
        {
            lock (_sync)
            {
                foreach (var eac in _EventAssignerControls)
                {
                    eac.DisplayChanged -= _OnChangedLededitcontrol;
                    eac.PrepareForDestroy();
                }
                // Clearing the lit-control ids here stops ids from controls of an earlier Build
                // from keeping the status true after a rebuild.
                _changedEventControls.Clear();
                _EventAssignerControls.Clear();
            }

            base.Destroy();
        }

        /// <summary>
        /// Ids of controls whose last reported LED status was anything other than off; each id
        /// appears at most once.
        /// </summary>
        protected List<ControlId> _changedEventControls = new List<ControlId>();

        /// <summary>
        /// A missing or non-LED argument counts as off. Removing the id before the optional re-add
        /// keeps the list free of duplicates. For example, with A and B lit, A going off leaves [B]
        /// and the status stays true; B going off then empties the list and the status becomes
        /// false.
        /// </summary>
        private void _OnChangedLededitcontrol(object sender, ValueEventArgs arg)
        {
            var ledArg = arg as LedValueEventArgs;
            var control = sender as AssignableControl;
            bool isON = ( ledArg != null ) && ( ledArg.LedStatus != LedStatus.LedOff);
            if (control != null)
            {
                lock (_sync)
                {
                    _changedEventControls.Remove(control.Id);
                    if (isON)
                        _changedEventControls.Add(control.Id);

                    SetCurrentStatus(_changedEventControls.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False);
                }
            }
            else if (sender is FunctionEventSourceHost)
                SetCurrentStatus(isON ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        public override void InvokeTest(bool on)
        {
            _OnChangedLededitcontrol(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            LogicEventSourceHostMemento mem = memento as LogicEventSourceHostMemento;
            if (mem != null)
            {
                _LogicFunctionId = mem.LogicSymbol;
                _DisplayName = mem.DisplayName;
                _IgnoreRegular = mem.IgnoreColor;

                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            FunctionEventSourceSettingsValueEventArgs eventArgs = args as FunctionEventSourceSettingsValueEventArgs;
            if (eventArgs != null)
            {
                _LogicFunctionId = eventArgs.FunctionId;
                _DisplayName = eventArgs.DisplayName;
                _IgnoreRegular = eventArgs.IgnoreRegular;

                Build();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new LogicEventSourceHostMemento
                (m_eventRoutingId, m_parentRoutingId, _LogicFunctionId, _DisplayName, _IgnoreRegular, SourceStatusIsIgnored, SourceIsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
                _LogicFunctionId, _DisplayName, _IgnoreRegular, SourceStatusIsIgnored, SourceIsEventTally);
        }

        [ProtoContract]
        public class LogicEventSourceHostMemento : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly string _Name;
            [ProtoMember(2)]
            private readonly AssignerRegularity _LogicType;
            [ProtoMember(3)]
            private readonly int _LogicRegular;
            [ProtoMember(4)]
            private readonly int _LogicIndex;
            [ProtoMember(5)]
            private readonly AssignerFunctionLocation _LogicLocation;
            [ProtoMember(6)]
            private readonly string _DisplayName;
            [ProtoMember(7)]
            private readonly bool _IgnoreColor;

            public LogicEventSourceHostMemento() { }

            /// <summary>
            /// A null function id is stored as a null name and default values, and LogicSymbol
            /// turns a null name back into a null id.
            /// </summary>
            public LogicEventSourceHostMemento(int eventRoutingId, int parentRoutingId, NetworkFunctionId logicId, string displayName, bool ignoreColor,
                bool ignoreRealTimeStatus, bool eventOnOneTimeStatus)
                : base(eventRoutingId, parentRoutingId, ignoreRealTimeStatus, eventOnOneTimeStatus, false)
            {
                _Name = logicId?.Name;
                _LogicType = logicId?.Regularity ?? default(AssignerRegularity);
                _LogicRegular = logicId?.Regular ?? 0;
                _LogicIndex = logicId?.Index ?? 0;
                _LogicLocation = logicId?.Location ?? default(AssignerFunctionLocation);
                _DisplayName = displayName;
                _IgnoreColor = ignoreColor;
            }

            public NetworkFunctionId LogicSymbol => _Name == null ? null : new NetworkFunctionId(_Name, _LogicType, _LogicRegular, _LogicIndex, _LogicLocation);

            public string DisplayName => _DisplayName;

            public bool IgnoreColor => _IgnoreColor;
        }
    }
}
