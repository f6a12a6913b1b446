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
    /// <summary>
    /// Event destination host that generates a MIDI message.
    /// </summary>
    ///
    class TemplateDatabaseEditor
        : EventDestinationHost
    {
        #region Variables

        ///
        /// <summary>
        /// Reflects whether this host is routable.
        /// </summary>
        ///
        private readonly bool isRoutable = true;

        ///
        /// <summary>
        /// MIDI IO interface.
        /// </summary>
        ///
        private MidiSelriFen midiSource;

        #endregion

        #region Properties

        ///
        /// <summary>
        /// The MIDI message generated when this host fires.
        /// </summary>
        ///
        private MidiMessage message;

        ///
        /// <summary>
        /// <c>true</c> if the MIDI message is sent on all channels.
        /// </summary>
        ///
        private bool sendToAllChannels;

        #endregion

        #region Constructors

        public TemplateDatabaseEditor(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            sendToAllChannels = true;
        }

        #endregion

        #region Methods

        ///
        /// <summary>
        /// Returns true if this object is routable.
        /// CAUTION: This must agree with CollateModuleSettings and GetRoutable().
        /// </summary>
        /// <returns></returns>
        ///
        public override bool IsRoutable
        {
            get { return isRoutable; }
        }

        ///
        /// <summary>
        /// Returns this object as an IRoutable for construction of audio property maps.
        /// CAUTION: This cannot be null if IsRoutable is true. It must agree with IsRoutable(),
        /// CollateModuleSettings and GpioEventHost.
        /// </summary>
        /// <returns></returns>
        ///
        public override IRoutable GetRoutable()
        {
            return midiSource;
        }

        public override void Build()
        {
            Destroy();

            base.Build();

            // A new MIDI source is created on every Build and is registered as this event's
            // trigger range.
            midiSource = new MidiSelriFen(m_parentRoutingId);

            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.EventHost, m_eventRoutingId)
            {
                Sources = new[] { midiSource }
            });
        }

        public override void Destroy()
        {
            if (midiSource != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.EventHost, m_eventRoutingId)
                {
                    Sources = new[] { midiSource }
                });
                midiSource = null;
            }

            base.Destroy();
        }

        protected override void Fire()
        {
            if (CurrentStatus is BoolValueEventArgs)
            {
                var boolValue = (CurrentStatus as BoolValueEventArgs).BoolValue;

                // A message is sent only when the event becomes active; becoming inactive sends
                // nothing.
                if (boolValue)
                {
                    var args = new MidiOutputActionEventArgs(message, true, true, sendToAllChannels);
                    midiSource?.GenerateOutput(args);
                }
            }
        }

        /// <summary>
        /// Reconfigures this object from an immutable memento.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner"></param>
        ///
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var hostMemento = memento as MemoryDatabaseEditor;
            if (hostMemento != null)
            {
                message = hostMemento.SelectDeployment;
                sendToAllChannels = hostMemento.HideComponent;
                // Settings loaded from a memento are marked as coming from configuration, and this
                // creation type is reported back through CollateEventArgs.
                CreationType = ModuleCreationType.FromConfiguration;
            }
        }

        ///
        /// <summary>
        /// Configures this object from event args.
        /// </summary>
        /// <param name="args"></param>
        ///
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var destinationSettings = args as MidiEventDestinationSettingsValueEventArgs;
            if (destinationSettings != null)
            {
                message = destinationSettings.Message;
                sendToAllChannels = destinationSettings.SendToAllChannels;
            }
        }

        public void AttachTemplate(EventModuleSettingsValueEventArgs args, Event owner, ModuleCreationType
        creationType)
        {
            // None leaves the current creation type unchanged, so only explicit creation types
            // replace it.
            if (creationType != ModuleCreationType.None)
            {
                CreationType = creationType;
            }

            ConfigureFromEventArgs(args, owner);
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new MemoryDatabaseEditor(
                m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels);
        }

        public override EventModuleSettingsValueEventArgs
            CollateEventArgs()
        {
            return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, message, sendToAllChannels, CreationType);
        }

        #endregion

        #region Nested Classes

        #region Nested type: MemoryDatabaseEditor

        ///
        /// <summary>
        /// Immutable memento containing a MIDI event host's state.
        /// </summary>
        ///
        [ProtoContract]
        public class MemoryDatabaseEditor : EventDestinationHostMemento
        {
            #region Variables

            ///
            /// <summary>
            /// The MIDI Message that is generated when this listener is fired.
            /// </summary>
            ///
            [ProtoMember(1)]
            private readonly MidiMessage message;

            ///
            /// <summary>
            /// <c>true</c> if the MIDI message generated should be sent on all channels.
            /// </summary>
            ///
            [ProtoMember(2)]
            private readonly bool sendToAllChannels;

            #endregion

            public MemoryDatabaseEditor()
            {
            }

            public MemoryDatabaseEditor(int eventRoutingId, int parentRoutingId, MidiMessage message, bool sendToAllChannels)
                : base(eventRoutingId, parentRoutingId)
            {
                this.message = message;
                this.sendToAllChannels = sendToAllChannels;
            }

            public MidiMessage SelectDeployment
            {
                get { return message; }
            }

            public bool HideComponent
            {
                get { return sendToAllChannels; }
            }
        }
        #endregion
        #endregion
    }
}
