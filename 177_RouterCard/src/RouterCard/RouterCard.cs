using System;
using System.Diagnostics;
using Domains = PRIRORA.SolraLor.Domains;
using Device = IODevice;
using MidiLib = PRIRORA.NetworkTypes.MidiLib;
using Severity = PRIRORA.Severity;
using Utils = PRIRORA.TalbeVik;

namespace RouterCard
{
    #region MemoryTreePaneSite
    /// <summary>
    /// Selection list of the router card, sending protocol messages to the hardware
    /// </summary>
    internal sealed class MemoryTreePaneSite : MidiIO.SelectionList
    {
        readonly Device.FileTable cardNode;

        readonly Utils.IO.MidiController midiController;

        /// <summary>
        /// Starts at zero until the setter is called, so sends made before that go to the first
        /// chain position.
        /// </summary>
        int daisyChainIndex;

        /// <summary>
        /// <see cref="MidiIO.SelectionList"/>
        /// </summary>
        public MemoryTreePaneSite(Device.FileTable node, Utils.IO.MidiController controller, PRIRORA.Severity.SeverityTraceSource traceSource) :
            base((int)((Domains.Domain)node.ChangeCondition).Index, traceSource)
        {
            // The node is kept as given; the base constructor has already cast its ChangeCondition
            // to a domain and taken the index, so the cast fails at construction if
            // ChangeCondition is not a domain.
            cardNode = node;
            midiController = controller;
        }

        /// <summary>
        /// Node representing card protocol module
        /// </summary>
        public Device.FileTable BatchBuildDomain
        {
            get { return cardNode; }
        }

        /// <summary>
        /// Daisy chain index in case of redundant or mirrored router systems
        /// </summary>
        internal int DaisyChainIndex
        {
            get { return daisyChainIndex; }
            set { daisyChainIndex = value; }
        }

        /// <summary>
        /// Message which is received from the protocol machine 
        /// </summary>
        /// <param name="message">received message or null</param>
        protected override void UnregisterView(MidiLib.MidiMessage message)
        {
            // A null message is dropped with no trace, while a message whose payload is null is
            // logged as a warning, so the two cases are told apart in the log.
            if (message == null)
            {
                return;
            }
            var data = message.Message;
            if (data == null)
            {
                this.rootAddress.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }
            // Sends only the message's payload bytes, addressed to the daisy-chain position held
            // when this runs; a change of DaisyChainIndex affects only later sends.
            midiController.SendData(data, DaisyChainIndex);
            // Logged after SendData returns, so if SendData throws, this line is not written.
            this.rootAddress.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", message);
        }
    }
    #endregion

    /// <summary>
    /// Bookmark categories of the Router card
    /// </summary>
    internal enum BookmarkEditorPaneSite
    {
        /// <summary>
        /// No params!
        /// </summary>
        childHandler = 0,
        /// <summary>
        /// Local port param
        /// </summary>
        sessionPosition = 1,
        /// <summary>
        /// Remote port param
        /// </summary>
        idInstance = 2,
        /// <summary>
        /// Local IP param
        /// </summary>
        userDataAvailable = 3,
        /// <summary>
        /// IP param
        /// </summary>
        containerInstance = 4,
        /// <summary>
        /// Local IP + port param
        /// </summary>
        nameHandle = 5,
        /// <summary>
        /// Model param
        /// </summary>
        firstVersion = 6,
        /// <summary>
        /// Type of input/output
        /// </summary>
        nameLength = 7,
        /// <summary>
        /// Levels to be used
        /// </summary>
        namesList = 8,
        /// <summary>
        /// Size of input/output
        /// </summary>
        firstOptions = 9,
        /// <summary>
        /// Level mode
        /// </summary>
        activeCancel = 10,
        /// <summary>
        /// Levels to be used at slaved ports
        /// </summary>
        idMap = 11,
        /// <summary>
        /// Level mode at slaved ports
        /// </summary>
        dataMap = 12,
        /// <summary>
        /// Label update
        /// </summary>
        lastCategory = 13,




        /// <summary>
        /// call this category to avoid conflicts
        /// </summary>
        previousUserData = 20,

        /// <summary>
        /// The values from here on are not consecutive, so new categories must be given values that
        /// are not already taken, not the next free number.
        /// </summary>
        syncObjectCount = 30,

        parentWindow = 95,


        activeOptions = 110,





        handlerSet = 189,

        reasonPosition = 190,

        idInitialized = 510,

        addressAvailable = 830,
    }
}
