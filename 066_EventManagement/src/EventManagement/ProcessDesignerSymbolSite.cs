using System;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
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
    /// Collection of standard destination hosts.
    /// </summary>
    internal class ProcessDesignerSymbolSite : EventDestinationHost
    {
        #region MEMBER VARS
        /// <summary>
        /// The MIDI source
        /// </summary>
        private MidiSelriFen namesMap;

        /// <summary>
        /// The MIDI message data
        /// </summary>
        private MidiMessage firstKeywords;

        /// <summary>
        /// Whether to override the channel that it sends the MIDI message on, sending it to all channels
        /// </summary>
        private bool managerID;

        /// <summary>
        /// Gets if module is routable or not
        /// </summary>
        private readonly bool sessionMap = true;
        #endregion

        #region CTOR
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The id</param>
        /// <param name="parentRoutingId">Routing id of the parent.</param>
        public ProcessDesignerSymbolSite(int activeSession, int parentLock, SeverityTraceSource optionsCache)
            : base(activeSession, parentLock, optionsCache)
        {
            // By default the message is sent to all channels until settings replace this.
            managerID = true;
        }
        #endregion

        #region PROTECTED
        /// <summary>
        /// Debug name to be used in messages
        /// </summary>
        protected override string DebugTracableTypeName => "MidiOutputEventDestinationHost";

        /// <summary>
        /// Gets Determines whether the module can be routed.
        /// </summary>
        public override bool IsRoutable => sessionMap;

        /// <summary>
        /// Gets this routable.
        /// </summary>
        /// <returns>The Source used for routing. <see cref="IRoutable" /></returns>
        public override IRoutable GetRoutable()
        {
            // Null before Build has run and after Destroy.
            return namesMap;
        }

        /// <summary>
        /// Builds
        /// </summary>
        public override void Build()
        {
            Destroy();
            base.Build();
            // The source is created against the parent routing id, and Fire sends through it.
            namesMap = new MidiSelriFen(m_parentRoutingId);
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.logical, m_eventRoutingId) { Sources = new[] { namesMap } });
        }

        /// <summary>
        /// Destroy
        /// </summary>
        public override void Destroy()
        {
            if (namesMap != null)
            {
                // Uses the same event routing id key as Build, so the id must not change between
                // the two calls.
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.logical, m_eventRoutingId) { Sources = new[] { namesMap } });
                namesMap = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Fires
        /// </summary>
        /// <param name="forceStatusArgs">If passed in, forces the status of the destination host
        /// to whatever this is instead of its CurrentStatus</param>
        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            if ((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs boolArgs)
            {
                // Only a true trigger sends a message; false and non-bool status send nothing.
                if (boolArgs.BoolValue)
                {
                    // we have to copy it up since the event args object is created from this value
                    var midiOutputActionEventArgs = new MidiOutputActionEventArgs(firstKeywords, true, true, managerID);

                    // fire it
                    namesMap?.GenerateOutput(midiOutputActionEventArgs);
                }
            }
        }
        #endregion

        #region PUBLIC

        /// <summary>
        /// Configures this Event destination host from the provided memento
        /// </summary>
        /// <param name="memento">The memento to configure from</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            if (memento is ToolboxSerializerSymbolSite midiMemento)
            {
                firstKeywords = midiMemento.SortActivator;
                managerID = midiMemento.CopyStub;
                // Marks the host as restored from saved data, and CollateEventArgs passes this
                // creation type on.
                CreationType = ModuleCreationType.RecallSave;
            }
        }

        /// <summary>
        /// Configures this Event destination host from the provided GalUserEventArgs
        /// </summary>
        /// <param name="args">The Event args to configure from</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            if (args is MidiEventDestinationSettingsValueEventArgs midEventArgs)
            {
                firstKeywords = midEventArgs.Message;
                managerID = midEventArgs.SendToAllChannels;
            }
        }

        /// <summary>
        /// Used in the case of a Recall Macro
        /// This calls ConfigureFromEventArgs() and should only be used in this situation
        /// - From Global Switcher it is known that this method is called from a Recall Macro
        ///   and will only call into ConfigureFromEventArgs(), only New/Duplicate/Type can call this
        /// </summary>
        /// <param name="generalMacroEventArgs">Macro Event Args</param>
        /// <param name="owner">Host data</param>
        /// <param name="creationType">Creation Type that is calling this method, currently only RecallSave can call this</param>
        public void UnregisterMenuItem(EventModuleSettingsValueEventArgs activeSession, Event parentLock, ModuleCreationType optionsCache)
        {
            // None leaves the current creation type unchanged; any other value replaces it before
            // the settings are applied.
            if (optionsCache != ModuleCreationType.None)
            {
                CreationType = optionsCache;
            }

            // The settings are applied after the creation type is set, so anything that reads the
            // creation type during configuration sees the new value.
            ConfigureFromEventArgs(activeSession, parentLock);
        }

        /// <summary>
        /// Creates a memento of this EventDestinationHost from which it can be
        /// fully recreated later, using ConfigureFromMemento()
        /// </summary>
        /// <returns>The created memento</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            // serialize it
            return new ToolboxSerializerSymbolSite(m_eventRoutingId, m_parentRoutingId, firstKeywords, managerID);
        }

        /// <summary>
        /// Creates a GalUserEventArgs from this Event destination host from which it can be
        /// fully recreated later, using ConfigureFromEventArgs().
        /// </summary>
        /// <returns>The created GalUserEventArgs</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Unlike the other hosts, this includes the creation type, so a recall keeps its
            // RecallSave marking.
            return new MidiEventDestinationSettingsValueEventArgs(
                m_eventRoutingId,
                m_parentRoutingId,
                IsEnabled,
                CurrentStatusBool,
                firstKeywords,
                managerID,
                CreationType);
        }
        #endregion

        /// <summary>
        /// Class for serializing a GpiOutputEventDestinationHost
        /// </summary>
        [ProtoContract]
        public class ToolboxSerializerSymbolSite : EventDestinationHostMemento
        {
            /// <summary>
            /// Gets the the message to send
            /// </summary>
            [ProtoMember(1)]
            private readonly MidiMessage activeOptions;

            /// <summary>
            /// Gets if to send to all channels
            /// </summary>
            [ProtoMember(2)]
            private readonly bool namesAvailable;

            /// <summary>
            /// Default
            /// </summary>
            public ToolboxSerializerSymbolSite()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="optionsCache">The load event.</param>
            /// <param name="message">The message to send.</param>
            /// <param name="managerCollection">Whether to send to all channels.</param>
            /// <param name="isEnabled">If the module is enabled.</param>
            public ToolboxSerializerSymbolSite(int activeSession, int parentLock, MidiMessage optionsCache, bool managerCollection)
                : base(activeSession, parentLock)
            {
                // Tags 1 and 2 are the saved wire format and must keep their numbers.
                activeOptions = optionsCache;
                namesAvailable = managerCollection;
            }

            /// <summary>
            /// Gets The message to send.
            /// </summary>
            public MidiMessage SortActivator => activeOptions;

            /// <summary>
            /// Gets Whether to send to all channels.
            /// </summary>
            public bool CopyStub => namesAvailable;
        }
    }
}
