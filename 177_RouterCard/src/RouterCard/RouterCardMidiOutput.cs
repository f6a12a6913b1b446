/*
 * Sends MIDI messages to a MIDI controller. SendMessageToHardware, an override of the output
 * driver base, drops a null message silently and warns before dropping one whose payload is null.
 * Otherwise it passes the payload to the controller together with DaisyChainIndex and then traces
 * the message it sent.
 */
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORAMidi = PRIRORA.NetworkTypes.MidiLib.MidiMessage;

namespace RouterCard
{
    internal sealed class RouterCardMidiOutput : OutputDriverBase
    {
        private readonly PRIRORA.IODevice.DeviceIO m_NavigateFunction;
        private readonly MidiController m_Device;
        /// <summary>
        /// Stays 0 until the owner sets DaisyChainIndex, as MidiIODriver does right after
        /// construction, and it selects which device in the daisy chain receives the data.
        /// </summary>
        private int m_DaisyChainIndex;

        public RouterCardMidiOutput(PRIRORA.IODevice.DeviceIO navigateFunction, MidiController device, SeverityTraceSource trace)
            : base(navigateFunction.NetIO.Index, trace)
        {
            m_NavigateFunction = navigateFunction;
            m_Device = device;
        }

        public PRIRORA.IODevice.DeviceIO NavigateFunction { get { return m_NavigateFunction; } }

        internal int DaisyChainIndex
        {
            get { return m_DaisyChainIndex; }
            set { m_DaisyChainIndex = value; }
        }

        protected override void SendMessageToHardware(PRIRORAMidi midiMessage)
        {
            if (midiMessage == null)
            {
                return;
            }

            var messages = midiMessage.Message;
            if (messages == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }

            // DaisyChainIndex allows message to be sent to one of multiple Midi devices.
            m_Device.SendData(messages, m_DaisyChainIndex);

            Trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }
}
