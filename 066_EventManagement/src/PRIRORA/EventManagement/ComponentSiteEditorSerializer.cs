/*
 * Hosts a fader-start event source on top of ProjectTokenEditorSerializer. The start action chosen
 * at construction is kept and turned into an on/off flag each time the base drive is built, always
 * with the fixed value -50.0. Settings come in from either a saved memento or a settings-changed
 * event argument, and go out through CreateMemento and CollateEventArgs. The nested protobuf class
 * carries the two assigner values, the fader index and the ignore-mute flag. The inherited fields
 * outputList and windowID hold the fader index and the ignore-mute flag.
 */
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.EventManagement
{
    class ComponentSiteEditorSerializer : ProjectTokenEditorSerializer
    {
        /// <summary>
        /// Kept so that BuildDrive can recompute the on/off flag later without the caller passing
        /// the start action again.
        /// </summary>
        protected FaderStartAction queryHeader;

        /// <summary>
        /// The base receives true only when startAction is FaderStartAction.On; any other value
        /// gives false.
        /// </summary>
        public ComponentSiteEditorSerializer(int routingId, int parentRoutingId, SeverityTraceSource traceSource, FaderStartAction startAction) 
			: base(routingId, parentRoutingId, traceSource, -50.0, startAction == FaderStartAction.On ? true : false)
        {
            this.queryHeader = startAction;
        }

        protected override string DebugTracableTypeName
        {
            get
            {
                return "FaderStartEventSourceHost";
            }
        }
        
        /// <summary>
        /// Rebuilds only when either value differs from the inherited
        /// cancelAvailable/containerDisposed pair. For example, if the current pair is (r, 3),
        /// calling with (r, 3) does nothing, while (r, 4) rebuilds with -50.0 and the stored start
        /// flag.
        /// </summary>
        public void BuildDrive(AssignerRegularity regularity, int regular)
        {
            if (this.cancelAvailable != regularity || this.containerDisposed != regular)
            {
                this.BuildDrive(regularity, regular, -50.0, this.queryHeader == FaderStartAction.On ? true : false);
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // Base state is restored first. A memento of any other type leaves the fader fields
            // unchanged.
            base.ConfigureFromMemento(memento, owner);

            PackageOptionsEditorSerializer casted = memento as PackageOptionsEditorSerializer;
            if (casted != null)
            {
                this.outputList = casted.ConnectMethod;
                this.windowID = casted.CopyClient;
                this.BuildDrive(casted.ViewStore, casted.CopyDevice);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            // Args of another type only get the base configuration; the fader fields and the drive
            // stay as they were.
            FaderStartEventSourceSettingsValueEventArgs casted = args as FaderStartEventSourceSettingsValueEventArgs;
            if (casted != null)
            {
                this.outputList = casted.FaderIndex;
                this.windowID = casted.IgnoreMute;
                this.BuildDrive(casted.Regularity, casted.Regular);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // The arguments follow the nested constructor's parameter order, so the regularity and
            // regular values land in protobuf members 1 and 2.
            return new PackageOptionsEditorSerializer(this.m_eventRoutingId, this.m_parentRoutingId, this.cancelAvailable, this.containerDisposed, this.outputList, this.windowID, this.SourceStatusIsIgnored);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(this.m_eventRoutingId, this.m_parentRoutingId, this.IsEnabled, this.CurrentStatusBool, this.cancelAvailable, this.containerDisposed, this.outputList, this.windowID, this.SourceStatusIsIgnored);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate starts with regularity, regular and fader index set to zero, but keeps
            // the ignore-mute and source-status-ignored flags.
            return new FaderStartEventSourceSettingsValueEventArgs(this.m_eventRoutingId, this.m_parentRoutingId, this.IsEnabled, this.CurrentStatusBool, 0, 0, 0, this.windowID, this.SourceStatusIsIgnored);
        }

        [ProtoContract]
        public class PackageOptionsEditorSerializer : EventSourceHost.EventSourceHostMemento
        {
            /// <summary>
            /// Members 1 to 4 are the wire tags; changing them breaks reading mementos stored
            /// earlier.
            /// </summary>
            [ProtoMember(1)]
            private readonly AssignerRegularity regularity = 0;
            [ProtoMember(2)]
            private readonly int regular = 0;
            [ProtoMember(3)]
            private readonly int faderIndex = 0;
            [ProtoMember(4)]
            private readonly bool ignoreMute = false;
            /// <summary>
            /// Parameterless constructor for protobuf-net to create the instance before filling the
            /// tagged fields.
            /// </summary>
            public PackageOptionsEditorSerializer() { }
            /// <summary>
            /// The two trailing false values go to the base memento unchanged; only the
            /// source-status flag comes from the caller.
            /// </summary>
            public PackageOptionsEditorSerializer(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, int faderIndex, bool ignoreMute, bool sourceStatusIsIgnored) : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, false)
            {
                this.regularity = regularity;
                this.regular = regular;
                this.faderIndex = faderIndex;
                this.ignoreMute = ignoreMute;
            }
            public AssignerRegularity ViewStore { get { return regularity; } }
            public int CopyDevice { get { return regular; } }
            public int ConnectMethod { get { return faderIndex; } }
            public bool CopyClient { get { return ignoreMute; } }
        }
    }
}
