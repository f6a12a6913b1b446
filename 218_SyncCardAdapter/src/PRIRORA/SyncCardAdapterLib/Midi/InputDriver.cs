using System;

using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;

namespace PRIRORA.SyncCardAdapterLib.Midi
{
    /// <summary>
    /// Midi input driver for the SyncCardAdapter.
    /// </summary>
    public sealed class InputDriver
        : InputDriverBase
    {
        #region Construction and destruction

        /// <summary>
        /// Initialize a new instance of the InputDriver class.
        /// </summary>
        public InputDriver()
            : base(1, sitfTraceSource) {}

        #endregion

        #region SitfTraceSource

        /// <summary>
        /// The trace source for the class.
        /// </summary>
        static readonly SeverityTraceSource sitfTraceSource =
            new SeverityTraceSource("SyncCardAdapter.Midi.InputDriver");

        #endregion

        #region Event handling

        /// <summary>
        /// Invoked when new raw Midi data has been received by the hardware.
        /// </summary>
        public void OnRawMidiDataArrived(object sender, RawMidiDataEventArgs e)
        {
            // The switch check keeps the formatting of the event args out of the normal path when
            // verbose tracing is off.
            if (sitfTraceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
            {
                sitfTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "OnRawMidiDataArrived: Got new raw MIDI data {0}", e);
            }
            // Stored before processing so that Show reports this message even if processing
            // throws.
            m_lastMidiMessageReceived = e;
            // The whole buffer is always passed; its length is taken from the array itself rather
            // than from the args.
            ProcessMidiData(e.RawMidiData, e.RawMidiData.Length);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Display internal information for debugging purposes.
        /// </summary>
        /// <param name="preamble">Header lines to display all messages with.</param>
        public void Show(string preamble)
        {
            // The explicit casts reach interface members from the base class that are not exposed
            // on this type directly.
            Console.WriteLine(String.Format("{0}Index: {1}", preamble, ((IIndexed<int>)this).Index));
            Console.WriteLine(preamble + "Route name: " + ((IRoutable)this).RouteName);
            Console.WriteLine(String.Format("{0}Routing point: {1}", preamble, ((IRoutable)this).RoutingPoint));
            Console.WriteLine(preamble + "Last MIDI data received: " + (m_lastMidiMessageReceived != null ? m_lastMidiMessageReceived.ToString() : "Nothing received"));
        }

        /// <summary>
        /// The last received Midi message
        /// </summary>
        private RawMidiDataEventArgs m_lastMidiMessageReceived;

        #endregion
    }
}
