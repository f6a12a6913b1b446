/*
 * Turns incoming MIDI messages into a boolean OrderLine that is true when a message matches the
 * configured one. DeleteSolution first calls OpenActivator, then creates a fresh connection,
 * subscribes OnMidiInput and registers the connection as a trigger range under the event-source
 * sub-host; OpenActivator deregisters and unsubscribes it. The message and channel flag come from
 * DetachAction or RegisterSymbol and are exported again by UpdateStream and SelectAction.
 */
using System;
using MidiIO;
using ProtoBuf;
using PRIRORA.RoutingEngine;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;

namespace EventManagement {
    class PluginSerializerRegistryTree : CommandFactoryRegistryTree {
        private ClientListRegistryTree connection;
        private MidiMessage message;
        private bool respond;

        public PluginSerializerRegistryTree(int key, int id)
            : base(key, id) {
            // By default matching goes through SameMessageAnyChannel.
            respond = true;
        }

        /// <summary>
        /// Returns null until DeleteSolution has created a connection.
        /// </summary>
        public override ImageTypeRegistryTree DetachDrive() {
            return connection;
        }

        public override void DeleteSolution() {
            OpenActivator();
            base.DeleteSolution();
            connection = new ClientListRegistryTree(cancelInitialized);
            connection.managerListAndcancelInitialized += OnMidiInput;
            // The range is built from urlList and the new connection; OpenActivator builds it from
            // the same values to deregister it.
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.EventSource, urlList) { CheckMenuItem = new ClientListRegistryTree[] { connection } });
        }
        /// <summary>
        /// A null input never matches. With respond set and a configured message the comparison
        /// uses SameMessageAnyChannel; otherwise, including when no message is configured,
        /// CompareTo must return 0.
        /// </summary>
        private bool MatchesMessage(MidiMessage value) {
            if (value != null) {
                if (respond && message != null) {
                    return value.SameMessageAnyChannel(message);
                }
                return value.CompareTo(message) == 0;
            }
            return false;
        }
        private void OnMidiInput(Object sender, ServerProviderRegistryTree e) {
            // Every input event overwrites OrderLine, so a non-matching message sets it back to
            // false.
            OrderLine = MatchesMessage(e.Data as MidiMessage) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }

        /// <summary>
        /// Replays the configured message as if it had arrived on the connection, so the result
        /// comes from MatchesMessage alone.
        /// </summary>
        public override void CopyNetwork(bool value) {
            ServerProviderRegistryTree e = new ServerProviderRegistryTree(message);
            OnMidiInput(connection, e);
        }

        /// <summary>
        /// Only updates the settings; it does not call DeleteSolution, so the connection is rebuilt
        /// only when DeleteSolution runs next.
        /// </summary>
        public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree factory, SymbolRegistryTree package) {
            MemoryOptionsRegistryTree midiFactory = factory as MemoryOptionsRegistryTree;
            if (midiFactory != null) {
                message = midiFactory.DisableDisk;
                respond = midiFactory.FreeDevice;
            }
        }

        public override void RegisterSymbol(EventModuleSettingsValueEventArgs e) {
            MidiEventSourceSettingsValueEventArgs me = e as MidiEventSourceSettingsValueEventArgs;
            if (me != null) {
                message = me.Message;
                respond = me.RespondToAllChannels;
            }
        }

        public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream() {
            return new MemoryOptionsRegistryTree(urlList, cancelInitialized, message, respond);
        }

        public override EventModuleSettingsValueEventArgs SelectAction() {
            MidiEventSourceSettingsValueEventArgs me = new MidiEventSourceSettingsValueEventArgs(urlList, cancelInitialized, message, respond);
            return me;
        }

        public override void OpenActivator() {
            if (connection != null) {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.EventSource, urlList) { CheckMenuItem = new ClientListRegistryTree[] { connection } });
                connection.managerListAndcancelInitialized -= OnMidiInput;
            }
            base.OpenActivator();
        }

        /// <summary>
        /// Serialized settings for protobuf-net; the parameterless constructor serves
        /// deserialization, and the member tags fix the wire layout.
        /// </summary>
        [ProtoContract]
        public class MemoryOptionsRegistryTree : CommandFactoryRegistryTree.DatabaseAttributeRegistryTree {
            [ProtoMember(1)]
            readonly MidiMessage message;
            [ProtoMember(2)]
            readonly bool respond;

            public MemoryOptionsRegistryTree()
                : base() {
            }

            public MemoryOptionsRegistryTree(int key, int id, MidiMessage message, bool respond)
                : base(key, id) {
                this.message = message;
                this.respond = respond;
            }

            public MidiMessage DisableDisk {
                get {
                    return message;
                }
            }

            public bool FreeDevice {
                get {
                    return respond;
                }
            }
        }
    }
}
