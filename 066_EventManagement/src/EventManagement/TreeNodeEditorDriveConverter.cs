/*
 * Sends a stored gain value to fader gain functions while an event's status is true. Update builds
 * NetworkFunctionIds named "FaderGain" for the configured fader, for one regular or for all
 * regulars when m_ignoreRegular is set. It assigns an EventAssignerControl to each and keeps them
 * in m_controls. Fire sends m_gainValue as a RealValueEventArgs to every control. Settings arrive
 * through a memento or settings args, and the nested protobuf memento stores them.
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
    ///  Event Destination Host that sets fader gain
    /// </summary>
    internal class TreeNodeEditorDriveConverter : EventDestinationHost
    {
        #region Constants

        /// <summary>
        /// Also used as the prefix of each ControlId name, with the regular appended.
        /// </summary>
        private const string TypeName = "FaderEventDestinationHost";

        #endregion

        #region Fields

        protected AssignerRegularity m_regularity;
        protected int m_regular;
        protected bool m_ignoreRegular;
        /// <summary>
        /// Zero selects the plain "FaderGain" function, and any other value N selects "FaderGain"
        /// followed by N+1.
        /// </summary>
        protected int m_faderIndex;
        protected FaderDestinationOption m_option;

        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_controls =
            new Dictionary<NetworkFunctionId, EventAssignerControl>();

        /// <summary>
        /// Value sent when no memento or settings args have supplied GainValue yet.
        /// </summary>
        private double m_gainValue = -85.0;

        #endregion

        #region Properties

        protected override string DebugTracableTypeName
        {
            get { return TypeName; }
        }

        #endregion

        #region Constructors

        public TreeNodeEditorDriveConverter(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            m_option = FaderDestinationOption.FollowOn;
        }
        #endregion

        #region EventDestinationHost Methods

        protected override void Update()
        {
            // Clears the previous controls first, so Dictionary.Add below cannot meet a leftover
            // key and old assignments are released.
            Destroy();

            base.Update();

            // With m_ignoreRegular, every regular of m_regularity is used. Otherwise the list
            // holds only m_regular.
            IEnumerable<int> regular = m_ignoreRegular ? AssignerRegularityHelper.AllRegulars(m_regularity) : new[] {m_regular};

            foreach (int i in regular)
            {
                // A NotSet regularity builds nothing. Regulars below the regularity's minimum are
                // skipped one by one, so m_controls can end up empty.
                if (m_regularity != AssignerRegularity.NotSet &&
                    i >= AssignerRegularityHelper.Min(m_regularity))
                {
                    // For m_faderIndex 1 the name is "FaderGain2". The index is always 0 and the
                    // location always AudioServer.
                    var id = new NetworkFunctionId("FaderGain" + (m_faderIndex == 0 ? "" : (m_faderIndex + 1).ToString()),
                                                   m_regularity,
                                                   i,
                                                   0,
                                                   AssignerFunctionLocation.AudioServer);

                    // The control name is TypeName plus the regular, such as
                    // "FaderEventDestinationHost4" for regular 4.
                    var control =
                        new EventAssignerControl(new ControlId(TypeName + i.ToString(), AssignerRegularity.PerEvent,
                                                               m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, id);

                    m_controls.Add(id, control);
                }
            }
        }

        /// <summary>
        /// Calls PrepareForDestroy on every control before clearing the dictionary and running the
        /// base teardown.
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
            var argsBool = (forceStatusArgs ?? CurrentStatus) as BoolValueEventArgs;
            // Forced args take precedence over CurrentStatus. Only a true boolean sends the gain;
            // false or non-bool args send nothing.
            if (argsBool != null && argsBool.BoolValue)
            {
                foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> control in m_controls)
                {
                    control.Value.Send(new RealValueEventArgs(m_gainValue));
                }
            }
        }

        #region Configuration

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            // Only a CommandSettingsDriveConverter memento is read. All six settings are copied
            // before UpdateIfAllowed.
            var mem = memento as CommandSettingsDriveConverter;
            if (mem != null)
            {
                m_regularity = mem.Regularity;
                m_regular = mem.Regular;
                m_ignoreRegular = mem.IgnoreRegular;
                m_faderIndex = mem.FaderIndex;
                m_gainValue = mem.GainValue;
                m_option = mem.Option;
                UpdateIfAllowed();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            var ourArgs = args as FaderEventDestinationSettingsValueEventArgs;
            if (ourArgs != null)
            {
                m_regularity = ourArgs.Regularity;
                m_regular = ourArgs.Regular;
                m_ignoreRegular = ourArgs.IgnoreRegular;
                m_faderIndex = ourArgs.FaderIndex;
                m_gainValue = ourArgs.GainValue;
                m_option = ourArgs.Option;
                UpdateIfAllowed();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new CommandSettingsDriveConverter(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular,
                                                 m_ignoreRegular, m_faderIndex, m_gainValue, m_option);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
                                                                   CurrentStatusBool, m_regularity, m_regular,
                                                                   m_ignoreRegular, m_faderIndex, m_gainValue, m_option);
        }

        #endregion
        #endregion

        /// <summary>
        /// Protobuf memento for the fader settings. Tags 1 to 6 identify each field in stored data
        /// and must keep their numbers for older data to read back.
        /// </summary>
        [ProtoContract]
        public class CommandSettingsDriveConverter : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity m_regularity;

            [ProtoMember(2)]
            private readonly int m_regular;

            [ProtoMember(3)]
            private readonly bool m_ignoreRegular;

            [ProtoMember(4)]
            private readonly int m_faderIndex;

            /// <summary>
            /// Restored into m_gainValue by ConfigureFromMemento, replacing the default.
            /// </summary>
            [ProtoMember(5)]
            private readonly double m_gainValue;
            [ProtoMember(6)]
            private readonly FaderDestinationOption m_option;

            public CommandSettingsDriveConverter()
            {
            }

            public CommandSettingsDriveConverter(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular,
                                             bool ignoreRegular, int faderIndex, double gainValue, FaderDestinationOption option)
                : base(eventRoutingId, parentRoutingId)
            {
                m_regularity = regularity;
                m_regular = regular;
                m_ignoreRegular = ignoreRegular;
                m_faderIndex = faderIndex;
                m_gainValue = gainValue;
                m_option = option;
            }

            public AssignerRegularity Regularity
            {
                get { return m_regularity; }
            }

            public int Regular
            {
                get { return m_regular; }
            }

            public bool IgnoreRegular
            {
                get { return m_ignoreRegular; }
            }

            public int FaderIndex
            {
                get { return m_faderIndex; }
            }

            public double GainValue
            {
                get { return m_gainValue; }
            }

            public FaderDestinationOption Option
            {
                get { return m_option; }
            }
        }
    }
}
