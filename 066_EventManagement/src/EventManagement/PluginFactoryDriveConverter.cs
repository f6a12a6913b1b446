/*
 * Drives assigner functions from an event's boolean status. The destination is configured with a
 * function id, an option and an ignore-regular flag. Update turns that configuration into one
 * EventAssignerControl per target function, assigns each through Assigner.TheAssigner, and keeps
 * them in m_controls keyed by function id. Fire maps the status through the option to On, Off or a
 * press/release sequence sent to every control. Destroy releases the controls. The nested memento
 * flattens the function id into protobuf fields so the configuration can be saved and restored.
 */
using System;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    ///  Event Destination Host for Function Assignments
    /// </summary>
    internal class PluginFactoryDriveConverter : EventDestinationHost
    {
        #region Constants

        /// <summary>
        /// Also used as the prefix of every ControlId name, with the regular number appended.
        /// </summary>
        private const string TypeName = "FunctionEventDestinationHost";

        #endregion

        #region Fields

        protected NetworkFunctionId m_functionId;
        protected string m_displayName;
        /// <summary>
        /// Chosen in Fire to decide which switch messages each control receives. UpdateData can
        /// rewrite Unknown to Toggle for older data.
        /// </summary>
        protected FunctionDestinationOption m_option;
        /// <summary>
        /// When true, Update creates a control for every regular of the function's regularity, not
        /// only the one stored in m_functionId.
        /// </summary>
        protected bool m_ignoreRegular;

        /// <summary>
        /// Filled only by Update and emptied only by Destroy. Its keys are the function ids
        /// actually assigned.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_controls =
            new Dictionary<NetworkFunctionId, EventAssignerControl>();

        #endregion

        #region Properties

        protected override string DebugTracableTypeName
        {
            get { return TypeName; }
        }

        #endregion

        #region Constructors

        public PluginFactoryDriveConverter(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // FollowOn stays in effect until a memento or settings args supply another option.
            m_option = FunctionDestinationOption.FollowOn;
        }
        #endregion

        #region EventDestinationHost Methods

        protected override void Update()
        {
            // Destroy clears m_controls first. Without it, Dictionary.Add below would throw on a
            // key left from the previous build, and old controls would stay assigned.
            Destroy();

            base.Update();

            // No controls are built when the id is missing, its regularity is NotSet or its
            // location is Unknown. In those cases m_controls stays empty and Fire sends nothing.
            if (m_functionId != null &&
                ((FunctionId)m_functionId).Regularity != AssignerRegularity.NotSet &&
                m_functionId.Location != AssignerFunctionLocation.Unknown)
            {
                int first = ((FunctionId)m_functionId).Regular;
                // With m_ignoreRegular, every regular from AllRegulars is used. Otherwise a
                // single-element list holds the id's own Regular.
                IEnumerable<int> regular = m_ignoreRegular ? AssignerRegularityHelper.AllRegulars(((FunctionId)m_functionId).Regularity) : new[] { first };

                foreach (int i in regular)
                {
                    // In the ignore case, a new id copies the name, regularity, index and
                    // location, and replaces only the regular with i. Otherwise the configured id
                    // is used as is.
                    NetworkFunctionId nfid = m_ignoreRegular ?
                        new NetworkFunctionId(((FunctionId)m_functionId).Name,
                        ((FunctionId)m_functionId).Regularity,
                        i,
                        ((FunctionId)m_functionId).Index,
                        m_functionId.Location) : m_functionId;

                    // The control name is TypeName plus the regular. For regular 3 this gives
                    // "FunctionEventDestinationHost3", with PerEvent regularity and this host's
                    // routing ids.
                    var control =
                        new EventAssignerControl(new ControlId(TypeName + i.ToString(),
                                                               AssignerRegularity.PerEvent,
                                                               m_eventRoutingId,
                                                               m_parentRoutingId));

                    Assigner.TheAssigner.AssignById(control, nfid);

                    m_controls.Add(nfid, control);
                }
            }
        }

        /// <summary>
        /// Each control gets PrepareForDestroy before the dictionary is cleared and the base
        /// teardown runs, so no control is dropped without it.
        /// </summary>
        public override void Destroy()
        {
            foreach (EventAssignerControl control in m_controls.Values)
            {
                control.PrepareForDestroy();
            }

            m_controls.Clear();
            base.Destroy();
        }

        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            // Forced args take precedence over CurrentStatus. If the chosen value is not
            // BoolValueEventArgs, nothing is sent.
            var argsBool = (forceStatusArgs ?? CurrentStatus) as BoolValueEventArgs;
            if (argsBool != null)
            {
                bool boolValue = argsBool.BoolValue;
                // FollowOn and FollowOff act on both edges; Toggle, TurnOn and TurnOff act only
                // when the status turns on.
                switch (m_option)
                {
                    case FunctionDestinationOption.FollowOn:
                        Toggle(boolValue);
                        break;

                    // FollowOff switches off when the event turns on and on when it turns
                    // off.
                    case FunctionDestinationOption.FollowOff:
                        Toggle(!boolValue);
                        break;

                    case FunctionDestinationOption.Toggle:
                        if (boolValue)
                        {
                            PressAndRelease();
                        }
                        break;

                    case FunctionDestinationOption.TurnOn:
                        if (boolValue)
                        {
                            SwitchOn();
                        }
                        break;

                    case FunctionDestinationOption.TurnOff:
                        if (boolValue)
                        {
                            SwitchOff();
                        }
                        break;
                }
            }
        }

        #region Configuration

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            // Only the GroupStackDriveConverter memento type is read; other memento types leave
            // the settings unchanged. All four settings are copied before UpdateIfAllowed, so a
            // rebuild sees a consistent set.
            var mem = memento as GroupStackDriveConverter;
            if (mem != null)
            {
                m_functionId = mem.FunctionId;
                m_displayName = mem.DisplayName;
                m_option = mem.Option;
                m_ignoreRegular = mem.IgnoreRegular;
                UpdateIfAllowed();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            // Settings are taken only from FunctionEventDestinationSettingsValueEventArgs. Other
            // arg types leave this host unchanged after the base configuration.
            var ourArgs = args as FunctionEventDestinationSettingsValueEventArgs;
            if (ourArgs != null)
            {
                m_functionId = ourArgs.FunctionId;
                m_displayName = ourArgs.DisplayName;
                m_option = ourArgs.Option;
                m_ignoreRegular = ourArgs.IgnoreRegular;
                UpdateIfAllowed();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new GroupStackDriveConverter(m_eventRoutingId, m_parentRoutingId, m_functionId, m_displayName,
                                             m_option, m_ignoreRegular);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
                                                                  CurrentStatusBool, m_functionId, m_displayName,
                                                                  m_option, m_ignoreRegular);
        }
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Each control receives PrePress, Press and Release in that order before the next control
        /// is handled.
        /// </summary>
        private void PressAndRelease()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> control in m_controls)
            {
                control.Value.Send(SwitchValueEventArgs.PrePress);
                control.Value.Send(SwitchValueEventArgs.Press);
                control.Value.Send(SwitchValueEventArgs.Release);
            }
        }
        private void SwitchOn()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> control in m_controls)
            {
                control.Value.Send(SwitchValueEventArgs.On);
            }
        }
        private void SwitchOff()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> control in m_controls)
            {
                control.Value.Send(SwitchValueEventArgs.Off);
            }
        }
        /// <summary>
        /// Lets the FollowOn and FollowOff options share one path. A true value sends On to every
        /// control and a false value sends Off.
        /// </summary>
        private void Toggle(bool on)
        {
            if (on)
            {
                SwitchOn();
            }
            else
            {
                SwitchOff();
            }
        }

        #endregion

        #region Updates

        /// <summary>
        /// Data saved at version 1.1 or older with no option set is given Toggle, so those
        /// events keep pressing the function.
        /// </summary>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // For example, 1.1 passes because major is 1 and minor is at most 1, and 0.9 passes
            // because major is below 1. Version 1.2 fails, and so does any data whose option is
            // not Unknown.
            if ((oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1)) && m_option == FunctionDestinationOption.Unknown)
            {
                m_option = FunctionDestinationOption.Toggle;
            }
        }

        #endregion

        /// <summary>
        /// Protobuf memento that stores the function id as separate fields (tags 1 to 5), plus the
        /// display name, option and ignore flag.
        /// </summary>
        [ProtoContract]
        public class GroupStackDriveConverter : EventDestinationHostMemento
        {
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

            public GroupStackDriveConverter()
            {
            }

            public GroupStackDriveConverter(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName,
                                         FunctionDestinationOption option, bool ignoreRegular)
                : base(eventRoutingId, parentRoutingId)
            {
                // A null function id is stored as a null name, NotSet, zeros and Unknown, so it
                // can be told apart when read back.
                m_name = functionId == null ? null : ((FunctionId)functionId).Name;
                m_regularity = functionId == null ? AssignerRegularity.NotSet : ((FunctionId)functionId).Regularity;
                m_regular = functionId == null ? 0 : ((FunctionId)functionId).Regular;
                m_index = functionId == null ? 0 : ((FunctionId)functionId).Index;
                m_location = functionId == null ? AssignerFunctionLocation.Unknown : functionId.Location;
                m_displayName = displayName;
                m_option = option;
                m_ignoreRegular = ignoreRegular;
            }

            public NetworkFunctionId FunctionId
            {
                // A null name yields a null id. This round-trips a missing function id and makes
                // the Update guard skip building controls.
                get { return m_name == null ? null : new NetworkFunctionId(m_name, m_regularity, m_regular, m_index, m_location); }
            }

            public string DisplayName
            {
                get { return m_displayName; }
            }

            public FunctionDestinationOption Option
            {
                get { return m_option; }
            }

            public bool IgnoreRegular
            {
                get { return m_ignoreRegular; }
            }
        }
    }
}
