/*
 * Sends a configured MIDI message through a MidiSelriFen whenever the boolean event status is
 * true. Build replaces the selriFen and registers it as a trigger source, Destroy deregisters it,
 * and GetRoutable exposes that same instance between those calls. Settings come from a
 * DialogCollectionMethodTree memento, from settings event args, or through AddDirectory, which
 * also records a creation type that CollateEventArgs reports but the memento does not store.
 * Neither configure path calls Build.
 */
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
namespace EventManagement
{
    class TreeNodeLayoutMethodTree : EventDestinationHost
    {
        private MidiSelriFen selriFen;
        private MidiMessage message;
        private bool sendToAllChannels;
        private readonly bool isRoutable = true;

        public TreeNodeLayoutMethodTree(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // New hosts send to all channels until configuration says otherwise.
            sendToAllChannels = true;
        }
        protected override string DebugTracableTypeName => "MidiOutputEventDestinationHost";
        public override bool IsRoutable => isRoutable;
        public override IRoutable GetRoutable()
        {
            return selriFen;
        }
        public override void Build()
        {
            // Destroy first, so a rebuild drops the old registration before the new selriFen is
            // registered.
            Destroy();
            base.Build();
            selriFen = new MidiSelriFen(m_parentRoutingId);
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.EventManagement, m_eventRoutingId)
            {
                Sources = new MidiSelriFen[]
                {
                    selriFen
                }
            });
        }
        public override void Destroy()
        {
            if (selriFen is not null)
            {
                // Built with the same sub-host, routing id and source as the range Build
                // registered.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.EventManagement, m_eventRoutingId)
                {
                    Sources = new MidiSelriFen[]
                    {
                        selriFen
                    }
                });
                selriFen = null;
            }
            base.Destroy();
        }
        protected override void Fire()
        {
            // A false value or a non-boolean status sends nothing.
            if (CurrentStatus is BoolValueEventArgs && (CurrentStatus as BoolValueEventArgs).BoolValue)
            {
                MidiOutputActionEventArgs outputArgs = new MidiOutputActionEventArgs(message, true, true, sendToAllChannels);
                // Null-conditional call: before Build or after Destroy, firing does nothing.
                selriFen?.GenerateOutput(outputArgs);
            }
        }
        public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            DialogCollectionMethodTree methodTree = memento as DialogCollectionMethodTree;
            if (methodTree is not null)
            {
                message = methodTree.DeleteBookmark;
                sendToAllChannels = methodTree.CheckReference;
                // Only the memento path marks the module as created already laid out;
                // ConfigureFromEventArgs leaves CreationType unchanged.
                CreationType = ModuleCreationType.CREATED_ALREADY_LAYED_OUT;
            }
        }
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
            MidiEventDestinationSettingsValueEventArgs midiEventDestinationSettingsValueEventArgs = args as MidiEventDestinationSettingsValueEventArgs;
            if (midiEventDestinationSettingsValueEventArgs is not null)
            {
                message = midiEventDestinationSettingsValueEventArgs.Message;
                sendToAllChannels = midiEventDestinationSettingsValueEventArgs.SendToAllChannels;
            }
        }
        public void AddDirectory(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner, ModuleCreationType creationType)
        {
            // A NEW creation type leaves the current CreationType as it is; any other value
            // replaces it before the settings are applied.
            if (creationType != ModuleCreationType.NEW)
            {
                CreationType = creationType;
            }
            ConfigureFromEventArgs(args, owner);
        }
        public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Holds only the message and channel flag; CreationType isn't part of the memento, and
            // ConfigureFromMemento sets it to already laid out on restore.
            return new DialogCollectionMethodTree(m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels);
        }
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels, CreationType);
        }
        /// <summary>
        /// Protobuf contract with the message as member 1 and the channel flag as member 2.
        /// </summary>
        [ProtoContract]
        public class DialogCollectionMethodTree : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly MidiMessage message;
            [ProtoMember(2)]
            private readonly bool sendToAllChannels;
            /// <summary>
            /// Parameterless constructor for protobuf-net deserialization.
            /// </summary>
            public DialogCollectionMethodTree()
            {
            }
            public DialogCollectionMethodTree(int eventRoutingId, int parentRoutingId, MidiMessage message, bool sendToAllChannels) : base(eventRoutingId, parentRoutingId)
            {
                this.message = message;
                this.sendToAllChannels = sendToAllChannels;
            }
            public MidiMessage DeleteBookmark => message;
            public bool CheckReference => sendToAllChannels;
        }
    }
}
