/*
 * Output driver for a hub MIDI port that forwards the bytes of each outgoing MIDI message to a
 * MidiController, addressed by the daisy-chain index set on the driver.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TalbeVik.IO;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Represents an external HUB MIDI out.
    /// The HUB in question must be PRIRORA hardware HUB.
    /// </summary>
    sealed class MenuItemOptionsDirectoryManager : OutputDriverBase
    {
        readonly DeviceIO _deviceIO;
        readonly MidiController _midiController;
        /// <summary>
        /// Stays 0 until DaisyChainIndex is set, so messages sent before then go to index 0.
        /// </summary>
        int _hubCommPortIndex;

        public MenuItemOptionsDirectoryManager(DeviceIO deviceIO, MidiController midiController, PRIRORA.Severity.SeverityTraceSource trace) : base((int)deviceIO.NetIO.Index, trace)
        {
            this._deviceIO = deviceIO;
            this._midiController = midiController;
        }

        public DeviceIO AddPath
        {
            get { return _deviceIO; }
        }

        internal int DaisyChainIndex
        {
            get { return _hubCommPortIndex; }
            set { _hubCommPortIndex = value; }
        }

        /// <summary>
        /// A null message returns silently, and a message with a null byte array is traced as a
        /// warning and dropped. Otherwise the bytes go to the controller for the current
        /// DaisyChainIndex, and the send is traced at verbose level.
        /// </summary>
        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            // Ignore non MIDI events.
            if (midiMessage == null)
                return;

            byte[] messageBytes = midiMessage.Message;
            if (messageBytes == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }

            _midiController.SendData(messageBytes, DaisyChainIndex);

            Trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }
}
