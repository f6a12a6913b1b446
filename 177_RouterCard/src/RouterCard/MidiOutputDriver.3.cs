/*
 * Sends MIDI messages for one device IO through a MIDI controller, addressed by the device's place
 * in a daisy chain. The base class gets the network IO index as the driver index.
 * SendMessageToHardware ignores null messages, logs a warning and drops messages with no byte
 * data, and otherwise passes the bytes and DaisyChainIndex to the controller, then traces the send
 * at verbose level.
 */
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;

namespace RouterCard
{
    /// <summary>
    /// MidiOutputDriver
    /// </summary>
    internal sealed class MidiOutputDriver : OutputDriverBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MidiOutputDriver class.
        /// </summary>
        public MidiOutputDriver(DeviceIO deviceIO, MidiController midiController, SeverityTraceSource trace)
            : base((int)deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
            this.midiController = midiController;
        }
        #endregion

        private readonly DeviceIO deviceIO;
        private readonly MidiController midiController;

        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }

        /// <summary>
        /// Stays 0 until set, so messages go to chain position 0 by default.
        /// </summary>
        private int daisyChainIndex;

        /// <summary>
        /// The 0-based Midi Daisy Chain Index on the port this device is connected to
        /// </summary>
        internal int DaisyChainIndex { get { return daisyChainIndex; } set { daisyChainIndex = value; } }

        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            if (midiMessage == null)
                return;

            byte[] data = midiMessage.Message;
            if (data == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,"SendMessageToHardware: empty message");
                return;
            }
            
            // The chain index is read at send time, so a change applies to every later message
            // without rebuilding the driver.
            midiController.SendData(data, DaisyChainIndex);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }
}
