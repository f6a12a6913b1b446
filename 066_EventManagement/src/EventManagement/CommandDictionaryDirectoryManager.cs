/*
 * Implements a fader-start event source host that keeps a fader index and an ignore-mute flag
 * beside the inherited regularity state. It can be configured from a protobuf memento or from
 * settings event args. Both paths run the base configuration first, copy the fader fields, then
 * reapply the regularity through the guarded ProcessVector. CreateMemento and CollateEventArgs
 * write the same state back out, and a duplicate copy resets regularity and fader index.
 */
using ProtoBuf;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

using static PRIRORA.EventManagement.EventModuleHost;
using static PRIRORA.EventManagement.EventSourceHost;


namespace EventManagement
{
    internal class CommandDictionaryDirectoryManager : StreamTypeDirectoryManager
    {
        /// <summary>
        /// Kept so that reapplying a regularity can pass the same Rotate flag that was given to the
        /// base constructor.
        /// </summary>
        protected FaderStartAction faderStartAction;

        /// <summary>
        /// The -50.0 value and the Rotate flag given here are passed again by ProcessVector, so
        /// changing one place means changing both.
        /// </summary>
        public CommandDictionaryDirectoryManager(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource, FaderStartAction action)
            : base(eventRoutingId, parentRoutingId, traceSource, -50.0, action == FaderStartAction.Rotate)
        {
            faderStartAction = action;
        }

        protected override string DebugTracableTypeName
            => "FaderStartEventSourceHost";


        /// <summary>
        /// Forwards to the base overload only when the regularity or the regular value differs from
        /// the stored firstAddress and rootLog. For example, with Off and 3 stored, (Off, 3) does
        /// nothing while (Off, 4) is forwarded.
        /// </summary>
        public void ProcessVector(AssignerRegularity regularity, int regular)
        {
            if (firstAddress != regularity || rootLog != regular)
            {
                ProcessVector(regularity, regular, -50.0, faderStartAction == FaderStartAction.Rotate);
            }
        }


        public override void ConfigureFromMemento(EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            // The base configuration runs first so shared state is in place before the fader
            // fields. A memento of any other type leaves the fader fields unchanged.
            base.ConfigureFromMemento(memento, owner);
            if (memento is EditorEventArgsDirectoryManager faderStartMemento)
            {
                lastManager = faderStartMemento.DeployTreeNode;
                activePropStore = faderStartMemento.ExitMenuItem;
                // Uses the guarded overload, so a memento that matches the current regularity
                // causes no reprocessing.
                ProcessVector(faderStartMemento.ListTreeNode, faderStartMemento.CloneComponent);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            // Args of any other type get only the base configuration.
            if (args is FaderStartEventSourceSettingsValueEventArgs faderStartSettings)
            {
                lastManager = faderStartSettings.FaderIndex;
                activePropStore = faderStartSettings.IgnoreMute;

                ProcessVector(faderStartSettings.Regularity, faderStartSettings.Regular);
            }
        }

        /// <summary>
        /// Captures regularity, regular value, fader index, ignore-mute and source-status;
        /// ConfigureFromMemento reads them back through the memento's properties.
        /// </summary>
        public override EventModuleHostMemento CreateMemento()
        {
            return new EditorEventArgsDirectoryManager(m_eventRoutingId, m_parentRoutingId, firstAddress, rootLog, lastManager, activePropStore, SourceStatusIsIgnored);
        }

        /// <summary>
        /// Unlike the memento, the args also carry the enabled state and the current status.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, firstAddress, rootLog, lastManager, activePropStore, SourceStatusIsIgnored);
        }

        /// <summary>
        /// For a duplicate, regularity is reset to Off and the regular value and fader index to 0,
        /// while ignore-mute and source-status are kept.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, AssignerRegularity.Off, 0, 0, activePropStore, SourceStatusIsIgnored);
        }


        /// <summary>
        /// Protobuf member numbers 1 to 4 fix the serialized layout, so renumbering them would stop
        /// stored mementos from reading back correctly.
        /// </summary>
        [ProtoContractAttribute()]
        public class EditorEventArgsDirectoryManager : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity regularity;
            [ProtoMember(2)]
            private readonly int regular;
            [ProtoMember(3)]
            private readonly int faderIndex;
            [ProtoMember(4)]
            private readonly bool ignoreMute;

            /// <summary>
            /// A parameterless constructor is available for the serializer.
            /// </summary>
            public EditorEventArgsDirectoryManager()
                : base()
            {
            }

            /// <summary>
            /// The base receives the source-status flag followed by two false values.
            /// </summary>
            public EditorEventArgsDirectoryManager(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, int faderIndex, bool ignoreMute, bool sourceStatusIsIgnored)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, false)
            {
                this.regularity = regularity;
                this.regular = regular;
                this.faderIndex = faderIndex;
                this.ignoreMute = ignoreMute;
            }


            /// <summary>
            /// The property names differ from their fields: ListTreeNode returns the regularity,
            /// CloneComponent the regular value, DeployTreeNode the fader index and ExitMenuItem
            /// the ignore-mute flag.
            /// </summary>
            public AssignerRegularity ListTreeNode
                => regularity;

            public int CloneComponent
                => regular;

            public int DeployTreeNode
                => faderIndex;

            public bool ExitMenuItem
                => ignoreMute;
        }
    }
}
