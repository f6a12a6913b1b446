/*
 * Drives a network function from a boolean event status. Build binds one assigner control to the
 * configured function id, or, with ignore-regular set, one control to each regular of that id's
 * regularity. Fire reads the status and, depending on the destination option, switches every bound
 * function on or off or presses it once. Settings come in through a memento or settings event
 * args, and both paths are followed by Build. UpdateData remaps an option left by older stored
 * data.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using ProtoBuf;

namespace EventManagement
{
    class FunctionEventDestinationHost : PRIRORA.EventManagement.EventDestinationHost
    {

        #region Protected Members

        private const string TypeName = "FunctionEventDestinationHost";
        /// <summary>
        /// A null id, or one with None regularity or None location, leaves Build with no controls.
        /// </summary>
        protected NetworkFunctionId m_functionId;
        protected string m_displayName;
        /// <summary>
        /// One control per assigned function id. Build fills it, Destroy empties it, and every
        /// helper below sends to all entries.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_assignerControls = new Dictionary<NetworkFunctionId, EventAssignerControl>();
        protected FunctionDestinationOption m_option;
        /// <summary>
        /// When true, Build ignores the regular inside m_functionId and binds every regular of its
        /// regularity.
        /// </summary>
        protected bool m_ignoreRegular = false;

        #endregion

        #region Construction / Destruction

        public FunctionEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Execute is the default, so an unconfigured host makes the function follow the status
            // directly.
            m_option = FunctionDestinationOption.Execute;
        }

        #endregion

        #region IEventModuleHostModel Members

        protected override string DebugTracableTypeName
        {
            get { return TypeName; }
        }

        public override void Build()
        {
            // Destroy runs first so that earlier controls are released and the dictionary is
            // empty; otherwise Add would throw on a function id that was already present.
            Destroy();
            base.Build();

            // All three checks must pass; otherwise the dictionary stays empty and Fire sends
            // nothing.
            if (m_functionId != null &&
                m_functionId.Regularity != AssignerRegularity.None &&
                m_functionId.Location != AssignerFunctionLocation.None)
            {
                int regular = m_functionId.Regular;
                IEnumerable<int> allRegulars;
                if (!m_ignoreRegular)
                {
                    allRegulars = new int[] { regular };
                }
                else
                {
                    // With ignore on, the regular inside m_functionId is disregarded and the
                    // helper's full set for its regularity is used.
                    allRegulars = AssignerRegularityHelper.AllRegulars(m_functionId.Regularity);
                }

                foreach (int r in allRegulars)
                {
                    // With ignore on, each new id copies name, regularity, index and location and
                    // takes the loop's regular. For example, if the helper yields 1, 2 and 3,
                    // three ids are built that differ only in regular. With ignore off, the one
                    // stored id is used as it is.
                    NetworkFunctionId functionId = m_ignoreRegular ? new NetworkFunctionId(m_functionId.Name,
                                                                     m_functionId.Regularity,
                                                                     r,
                                                                     m_functionId.Index,
                                                                     m_functionId.Location) : m_functionId;

                    // The control is named after the type plus the regular, e.g.
                    // "FunctionEventDestinationHost2", and carries this event's and the parent's
                    // routing ids.
                    EventAssignerControl control = new EventAssignerControl(new ControlId(TypeName + r,
                                                                                     AssignerRegularity.Named,
                                                                                     m_eventRoutingId,
                                                                                     m_parentRoutingId));
                    // Assigns at the stored id's location; copied ids were built with that same
                    // location.
                    Assigner.TheAssigner.AssignById(control, functionId, m_functionId.Location);
                    // Keyed by function id, so the same id appearing twice in one build would make
                    // Add throw.
                    m_assignerControls.Add(functionId, control);
                }
            }
        }

        public override void Destroy()
        {
            // Each control is prepared for destruction before Clear drops the references.
            foreach (EventAssignerControl assigner in m_assignerControls.Values)
            {
                assigner.PrepareForDestroy();
            }
            m_assignerControls.Clear();
            base.Destroy();
        }

        protected override void Fire()
        {
            // A non-boolean status is ignored; every option below reads the same boolean.
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;
                switch (m_option)
                {
                    // Execute follows the status: true switches the functions on and false
                    // switches them off.
                    case FunctionDestinationOption.Execute:
                        {
                            SetFunctionState(value);
                        }
                        break;
                    // ExecuteUnless is the inverse: true switches the functions off and false
                    // switches them on.
                    case FunctionDestinationOption.ExecuteUnless:
                        {
                            SetFunctionState(!value);
                        }
                        break;
                    // Activate sends a press sequence on true and does nothing on false, so it
                    // never turns a function off.
                    case FunctionDestinationOption.Activate:
                        {
                            if (value == true)
                            {
                                PressFunction();
                            }
                        }
                        break;
                    // Deactivate and the Defeat case below behave the same: true switches the
                    // functions off and false does nothing.
                    case FunctionDestinationOption.Deactivate:
                        {
                            if (value == true)
                            {
                                SwitchFunctionOff();
                            }
                        }
                        break;
                    case FunctionDestinationOption.Defeat:
                        {
                            if (value == true)
                            {
                                SwitchFunctionOff();
                            }
                        }
                        break;
                }
            }
        }

        public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            // Mementos of other types are ignored. The function id comes back as a freshly built
            // NetworkFunctionId, or as null if none was saved.
            FunctionEventDestinationHostMemento m = memento as FunctionEventDestinationHostMemento;
            if (m != null)
            {
                m_functionId = m.FunctionId;
                m_displayName = m.DisplayName;
                m_option = m.Option;
                m_ignoreRegular = m.IgnoreRegular;
                // Build is needed because the function id and ignore flag decide which controls
                // exist.
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            // Base settings are applied before the function fields; args of another type stop
            // after this call.
            base.ConfigureFromEventArgs(args, owner);
            FunctionEventDestinationSettingsValueEventArgs a = args as FunctionEventDestinationSettingsValueEventArgs;
            if (a != null)
            {
                m_functionId = a.FunctionId;
                m_displayName = a.DisplayName;
                m_option = a.Option;
                m_ignoreRegular = a.IgnoreRegular;
                Build();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // The memento splits the function id into separate fields, and a null id is stored as
            // a null name.
            return new FunctionEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_functionId, m_displayName, m_option, m_ignoreRegular);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Besides the stored fields, reports the current enabled state and boolean status.
            return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool,
                                                                      m_functionId, m_displayName, m_option, m_ignoreRegular);
        }

        #endregion

        #region Helper Methods

        private void PressFunction()
        {
            // Each control receives the whole sequence in order (pre-press, press, release) before
            // the next control is sent anything.
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> a in m_assignerControls)
            {
                a.Value.Send(SwitchValueEventArgs.PrePress);
                a.Value.Send(SwitchValueEventArgs.Press);
                a.Value.Send(SwitchValueEventArgs.Release);
            }
        }

        private void SwitchFunctionOn()
        {
            // Sends On to every bound control; called from SetFunctionState when the state is
            // true.
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> a in m_assignerControls)
            {
                a.Value.Send(SwitchValueEventArgs.On);
            }
        }

        private void SwitchFunctionOff()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> a in m_assignerControls)
            {
                a.Value.Send(SwitchValueEventArgs.Off);
            }
        }

        private void SetFunctionState(bool state)
        {
            // Maps a boolean to On or Off for all controls. Execute passes the status here and
            // ExecuteUnless passes its negation.
            if (state)
            {
                SwitchFunctionOn();

            }
            else
            {
                SwitchFunctionOff();
            }
        }

        #endregion

        #region Public Methods

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Previous versions included a Defeat option that allowed a function to be deactivated only
            // by this object. Unfortunately, Deactivate activates all functions even if they were already
            // active under control of a higher priority event destination, causing improper state.
            // New definition:
            // Activate = Execute one(time) function if it is inactive, no effect if it is already active.
            // Deactivate = Execute one(time)function if it is active, no effect if it is already inactive.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // Runs only for data saved at version 1.1 or earlier: 0.9, 1.0 and 1.1 qualify,
                // while 1.2 and 2.0 do not. Only an Undefeat option is changed, to Activate; all
                // other options are kept.
                if (m_option == FunctionDestinationOption.Undefeat)
                {
                    m_option = FunctionDestinationOption.Activate;
                }
            }
        }
        #endregion


        /// <summary>
        /// Serialized with protobuf-net. The ProtoMember numbers identify each field in stored
        /// data, so changing or reusing a number would stop earlier mementos from reading back
        /// correctly.
        /// </summary>
        [ProtoContract]
        public class FunctionEventDestinationHostMemento : EventDestinationHost.EventDestinationHostMemento
        {
            #region Private Attributes
            /// <summary>
            /// The function id is stored as its name, regularity, regular, index and location under
            /// tags 1 to 5, and FunctionId reassembles them.
            /// </summary>
            [ProtoMember(1)]
            private readonly string m_name;
            [ProtoMember(2)]
            private readonly AssignerRegularity m_regularity;
            [ProtoMember(3)]
            private readonly int m_regular;
            [ProtoMember(4)]
            private readonly int m_index;
            [ProtoMember(5)]
            private readonly AssignerFunctionLocation m_location;
            [ProtoMember(6)]
            private readonly string m_displayName;
            [ProtoMember(7)]
            private readonly FunctionDestinationOption m_option;
            [ProtoMember(8)]
            private readonly bool m_ignoreRegular;

            #endregion

            #region Construction / Destruction
            /// <summary>
            /// Parameterless constructor that protobuf-net uses to create the instance during
            /// deserialization.
            /// </summary>
            public FunctionEventDestinationHostMemento()
            {
            }

            public FunctionEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName,
                                        FunctionDestinationOption option, bool ignoreRegular)
                : base(eventRoutingId, parentRoutingId)
            {
                // When functionId is null, every part takes a default: null name, None regularity
                // and location, and zero regular and index.
                m_name = functionId == null ? null : functionId.Name;
                m_regularity = functionId == null ? AssignerRegularity.None : functionId.Regularity;
                m_regular = functionId == null ? 0 : functionId.Regular;
                m_index = functionId == null ? 0 : functionId.Index;
                m_location = functionId == null ? AssignerFunctionLocation.None : functionId.Location;
                m_displayName = displayName;
                m_option = option;
                m_ignoreRegular = ignoreRegular;
            }
            #endregion

            #region Public Properties

            public NetworkFunctionId FunctionId
            {
                get
                {
                    // A null name means no function id was saved. Otherwise a new
                    // NetworkFunctionId is built on each read, so callers never share one
                    // instance.
                    if (m_name == null)
                    {
                        return null;
                    }
                    else
                    {
                        return new NetworkFunctionId(m_name, m_regularity, m_regular, m_index, m_location);
                    }
                }
            }
            public string DisplayName
            {
                get
                {
                    return m_displayName;
                }
            }
            public FunctionDestinationOption Option
            {
                get
                {
                    return m_option;
                }
            }
            public bool IgnoreRegular
            {
                get
                {
                    return m_ignoreRegular;
                }
            }

            #endregion
        }
    }
}
