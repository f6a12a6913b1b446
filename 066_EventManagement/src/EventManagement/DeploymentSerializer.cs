/*
 * Turns an event source on when an incoming MIDI message matches a stored message, and off for any
 * other message. Build creates a MIDI destination under the parent routing id, subscribes to its
 * detected-message event and registers it in the local trigger IO registry; Destroy deregisters it
 * and unsubscribes. Each detected message passes through ShowComponent, and the match result
 * becomes CurrentStatus. The stored message and the any-channel flag come from a memento or from
 * settings args, are written back by CreateMemento and CollateEventArgs, and are kept as protobuf
 * members 1 and 2 in the nested memento.
 */
using System;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;

namespace EventManagement
{
    class DeploymentSerializer : EventSourceHost
    {
        #region Data members
        /// <summary>
        /// Destination created by each Build and handed out by GetRoutable; null until the first
        /// Build.
        /// </summary>
        private MidiSignalDest valuesDisposed = null;
        /// <summary>
        /// Message to match against; while null, every comparison goes through CompareTo.
        /// </summary>
        private MidiMessage wrapperHeader = null;
        /// <summary>
        /// When true, a message matches the stored one on any MIDI channel; true until configured
        /// otherwise.
        /// </summary>
        private bool optionsLength = true;
        #endregion
        #region Constructors

        public DeploymentSerializer(int activeManager, int wrapperSet)
            : base(activeManager, wrapperSet)
        {
        }

        #endregion
        #region Event Module Host Members

        public override IRoutable GetRoutable()
        {
            return valuesDisposed;
        }

        public override void Build()
        {
            // Destroy runs first, so a rebuild removes the previous registration and handler
            // before creating new ones.
            Destroy();
            base.Build();
            valuesDisposed = new MidiSignalDest(m_parentRoutingId);
            valuesDisposed.DetectedMessage += BatchBuildPackage;
            // Registers a range holding only the new destination, keyed by the ClientRS485Gpi
            // sub-host and this event's routing id.
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.ClientRS485Gpi, m_eventRoutingId) { Dests = new[] { valuesDisposed } });
        }

        public override void Destroy()
        {
            if (valuesDisposed != null)
            {
                // The range is built the same way as in Build, with the same sub-host, routing id
                // and destination.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.ClientRS485Gpi, m_eventRoutingId) { Dests = new[] { valuesDisposed } });
                valuesDisposed.DetectedMessage -= BatchBuildPackage;
            }
            base.Destroy();
        }

        /// <summary>
        /// A null message never matches. With the any-channel flag set and a message stored,
        /// channels are ignored; otherwise CompareTo must return 0, and this branch also handles
        /// the case of no stored message.
        /// </summary>
        private bool ShowComponent(MidiMessage activeManager)
        {
            if (activeManager != null)
            {
                if (optionsLength && wrapperHeader != null)
                    return activeManager.SameMessageAnyChannel(wrapperHeader);
                
                return activeManager.CompareTo(wrapperHeader) == 0;
            }
            return false;
        }

        private void BatchBuildPackage(object activeManager, MidiInputEventArgs wrapperSet)
        {
            // A payload that is not a MidiMessage casts to null and so sets the status to False.
            CurrentStatus = ShowComponent(wrapperSet.Data as MidiMessage) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }

        public override void InvokeTest(bool on)
        {
            // A test with on sends the stored message itself, so the source turns on; with off, or
            // with no message stored, it turns off.
            MidiInputEventArgs args = new MidiInputEventArgs(on ? wrapperHeader : null);
            BatchBuildPackage(valuesDisposed, args);
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // A memento of any other type is ignored and the current settings stay.
            ActivityInvoker typedMemento = memento as ActivityInvoker;
            if (typedMemento != null)
            {
                wrapperHeader = typedMemento.ChangeServer;
                optionsLength = typedMemento.SortImage;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            // Args of any other type leave the stored message and flag unchanged.
            MidiEventSourceSettingsValueEventArgs typedArgs = args as MidiEventSourceSettingsValueEventArgs;
            if (typedArgs != null)
            {
                wrapperHeader = typedArgs.Message;
                optionsLength = typedArgs.RespondToAllChannels;
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new ActivityInvoker(m_eventRoutingId,
                                          m_parentRoutingId,
                                          wrapperHeader,
                                          optionsLength);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new MidiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, wrapperHeader, optionsLength);
        }
        #endregion
        /// <summary>
        /// Protobuf memento holding the stored message as member 1 and the any-channel flag as
        /// member 2, on top of the routing ids kept by the base memento.
        /// </summary>
        [ProtoContract]
        public class ActivityInvoker : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly MidiMessage activeUserData;
            [ProtoMember(2)]
            private readonly bool filterCount;

            /// <summary>
            /// Leaves both members at their defaults: no message and false.
            /// </summary>
            public ActivityInvoker()
            {

            }

            public ActivityInvoker(int activeManager, int wrapperSet, MidiMessage outputDisposed, bool optionsCollection) : base(activeManager, wrapperSet)
            {
                activeUserData = outputDisposed;
                filterCount = optionsCollection;
            }
            public MidiMessage ChangeServer
            {
                get { return activeUserData; }
            }
            public bool SortImage
            {
                get { return filterCount; }
            }
        }
    }
}
