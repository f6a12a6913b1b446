/*
 * Sends a configured MIDI message whenever a true boolean event arrives. DeployAspect creates a
 * StreamStreamServerLayout node from syncObjectCache and registers it in LocalTriggerIORegistry as
 * a MIDI range keyed by nextPropStore, replacing any earlier node. DisposeWindow deregisters a
 * range built the same way. The message and the all-channels flag come from AssemblyManager or
 * MidiEventDestinationSettingsValueEventArgs, and GenerateOutline and ClearMenu write them back
 * out.
 */
using MidiIO;
using ProtoBuf;
using PRIRORA.RoutingEngine;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement {
    class VectorCollection : ToolboxFactory {
        private StreamStreamServerLayout midiNode;
        private MidiMessage message;
        /// <summary>
        /// True until settings say otherwise. It is passed as the last argument of each
        /// MidiOutputActionEventArgs.
        /// </summary>
        private bool sendToAllChannels = true;

        public VectorCollection(int nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache){}
        
        public override FormSetServerLayout ProcessTextFile() {
            return midiNode;
        }
        public override void DeployAspect() {
            // An existing node is deregistered before the new one is created and registered, so
            // the earlier registration is removed first.
            if (midiNode != null)
                DisposeWindow();
            midiNode = new StreamStreamServerLayout(syncObjectCache);

            LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
            TriggerSlotIORange range = new TriggerSlotIORange(SubHostID.MIDI, nextPropStore);
            range.AttachNode = new[] { midiNode };
            registry.RegisterRange(range);
        }
        public override void DisposeWindow() {
            LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
            TriggerSlotIORange range = new TriggerSlotIORange(SubHostID.MIDI, nextPropStore);
            range.AttachNode = new[] { midiNode };
            registry.DeregisterRange(range);
        }
        protected override void IncreaseWindow(){
            if (RebuildNetwork is BoolValueEventArgs){
                bool isOn = (RebuildNetwork as BoolValueEventArgs).BoolValue;
                // Only true sends; false and non-boolean values send nothing. Each send builds new
                // event args from the current message, with both middle flags set to true.
                if (isOn){
                    MidiOutputActionEventArgs args = new MidiOutputActionEventArgs(message, true, true, sendToAllChannels);
                    midiNode.NavigateImage(args);
                }
            }
        }

        public override void FormatDialog(DockingPaneLoader.BookmarkConverter nextPropStore, Window syncObjectCache){
            // Settings replace only the message and the flag. The node keeps its registration, and
            // the next true value sends the new message.
            AssemblyManager mido = nextPropStore as AssemblyManager;
            if (mido != null){
                this.message = mido.ShowAssistant;
                this.sendToAllChannels = mido.JoinCondition;
            }
        }
        public override void DisconnectEditor(EventModuleSettingsValueEventArgs nextPropStore){
            MidiEventDestinationSettingsValueEventArgs args = nextPropStore as MidiEventDestinationSettingsValueEventArgs;
            if (args != null){
                this.message = args.Message;
                this.sendToAllChannels = args.SendToAllChannels;
            }
        }
        public override DockingPaneLoader.BookmarkConverter GenerateOutline(){
            return new AssemblyManager(nextPropStore, syncObjectCache, message, sendToAllChannels);
        }
        public override EventModuleSettingsValueEventArgs ClearMenu(){
            MidiEventDestinationSettingsValueEventArgs med = new MidiEventDestinationSettingsValueEventArgs(nextPropStore, syncObjectCache, message, sendToAllChannels);
            return med;
        }

        /// <summary>
        /// Protobuf form of the settings: member 1 is the MIDI message and member 2 the
        /// all-channels flag. The parameterless constructor leaves both at their defaults.
        /// </summary>
        [ProtoContract ]
        public class AssemblyManager : ToolboxFactory.FunctionTable {
            [ProtoMember(1 )]
            private readonly MidiMessage message;
            [ProtoMember(2 )]
            private readonly bool sendToAllChannels;

            public AssemblyManager(){ }
            public AssemblyManager(int nextPropStore, int syncObjectCache, MidiMessage activeManager, bool wrapperDisposed)
                : base(nextPropStore, syncObjectCache) {
                    message = activeManager;
                    sendToAllChannels = wrapperDisposed;
            }

            public MidiMessage ShowAssistant{
                get { return message; }
            }
            public bool JoinCondition{
                get { return sendToAllChannels; }
            }
        }
    }
}
