/*
 * Sends a stored MIDI message whenever this destination's source delivers a true
 * BoolValueEventArgs. DeleteSolution calls OpenActivator to deregister any earlier trigger range,
 * wires the base, then creates a fresh ControlSetRegistryTree from cancelInitialized and registers
 * it with LocalTriggerIORegistry. DisconnectImage hands each outgoing message to that object. The
 * message and the boolean flag come in through DetachAction (a stored
 * DialogDictionaryRegistryTree) or RegisterSymbol (MIDI destination settings). UpdateStream and
 * SelectAction export them again, and the nested protobuf class holds them for storage.
 */
using ProtoBuf;
using PRIRORA.RoutingEngine;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using MidiIO;

//  Disable warnings about different inheritents of doc comments
#pragma warning disable 1570 //  XML comment has badly formed XML
#pragma warning disable 1572 //  XML comment has a param tag, but there is no parameter by that name
#pragma warning disable 1573 //  Parameter has no matching param tag in the XML comment (but other parameters do)

namespace EventManagement
{
    /// <summary>
    ///     Supports an event destination that sends a midi message when the event fires.
    /// </summary>
    internal class BitmapCollectionRegistryTree : ConnectionEditorRegistryTree
    {
        /// <summary>
        /// Created by DeleteSolution and returned by DetachDrive. It is null until the first
        /// DeleteSolution, which is why OpenActivator checks it before deregistering.
        /// </summary>
        private ControlSetRegistryTree filterInitialized;
        /// <summary>
        /// The message sent on every true value. Only DetachAction and RegisterSymbol set it, so it
        /// holds its default until settings arrive.
        /// </summary>
        private MidiMessage uriToken;
        private bool handlerCollection;
        public BitmapCollectionRegistryTree(int eventSource, int mnemonic) : base(eventSource, mnemonic)
        {
            // The flag starts true and keeps that value until DetachAction or RegisterSymbol
            // supplies one.
            handlerCollection = true;
        }

        public override ImageTypeRegistryTree DetachDrive()
        {
            return filterInitialized;
        }

        public override void DeleteSolution()
        {
            OpenActivator();
            base.DeleteSolution();

            // A new target object is made on each wiring. The range registered below refers to
            // this instance.
            filterInitialized = new ControlSetRegistryTree(cancelInitialized);
            LocalTriggerIORegistry.Instance.RegisterRange(
                new TriggerSlotIORange(SubHostID.EventTrigger, urlList) {ResolveDockingPane = new ControlSetRegistryTree[] {filterInitialized}});
        }

        public override void OpenActivator()
        {
            if (filterInitialized != null)
            {
                // The range is rebuilt with the same sub host, urlList and current target as the
                // one registered in DeleteSolution.
                LocalTriggerIORegistry.Instance.DeregisterRange(
                    new TriggerSlotIORange(SubHostID.EventTrigger, urlList) {ResolveDockingPane = new ControlSetRegistryTree[] {filterInitialized}});
            }

            base.OpenActivator();
        }

        protected override void DisconnectImage()
        {
            // Message from event source
            if (OrderLine is BoolValueEventArgs)
            {
                bool fire = (OrderLine as BoolValueEventArgs).BoolValue;

                // Only true values send. A false value from the source produces no MIDI output.
                if (fire)
                {
                    var MidiOutputActionEventArgs = new MidiOutputActionEventArgs(uriToken, true, true, handlerCollection);

                    filterInitialized.SaveServer(MidiOutputActionEventArgs);
                }
            }
        }

        public override void DetachAction(MenuItemAttributeRegistryTree eventSource, SymbolRegistryTree mnemonic)
        {
            // Other parameter types are ignored and the current settings stay. Nothing is rewired
            // here; the new message is used at the next true value.
            var parameters = eventSource as DialogDictionaryRegistryTree;
            if (parameters != null)
            {
                uriToken = parameters.DisableDisk;
                handlerCollection = parameters.SavePage;
            }
        }

        public override void RegisterSymbol(EventModuleSettingsValueEventArgs MixEventParameters)
        {
            // Any settings object of another type leaves the message and flag unchanged.
            var parameters = MixEventParameters as MidiEventDestinationSettingsValueEventArgs;
            if (parameters != null)
            {
                uriToken = parameters.Message;
                handlerCollection = parameters.SendToAllChannels;
            }
        }

        public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream()
        {
            return new DialogDictionaryRegistryTree(urlList, cancelInitialized, uriToken, handlerCollection);
        }


        public override EventModuleSettingsValueEventArgs SelectAction()
        {
            var eventSourceParametersValueEventArgs = new MidiEventDestinationSettingsValueEventArgs(urlList, cancelInitialized, uriToken, handlerCollection);

            return eventSourceParametersValueEventArgs;
        }

        [ProtoContract]
        public class DialogDictionaryRegistryTree : ConnectionEditorRegistryTree.GroupDictionaryRegistryTree
        {
            /// <summary>
            /// The ProtoMember numbers fix the serialized layout, so renumbering them stops earlier
            /// stored data from reading back into these fields.
            /// </summary>
            [ProtoMember(1)] private readonly MidiMessage timerPosition;
            [ProtoMember(2)] private readonly bool childCategory;

            /// <summary>
            /// The parameterless constructor lets protobuf-net create the object and then fill the
            /// readonly fields from stored data.
            /// </summary>
            public DialogDictionaryRegistryTree()
            {
            }

            public DialogDictionaryRegistryTree(int eventSource, int mnemonic, MidiMessage parentVersion, bool childUrl) : base(eventSource, mnemonic)
            {
                timerPosition = parentVersion;
                childCategory = childUrl;
            }


            public MidiMessage DisableDisk
            {
                get
                {
                    return timerPosition;
                }
            }

            public bool SavePage
            {
                get
                {
                    return childCategory;
                }
            }
        }
    }
}
