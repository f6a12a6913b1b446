/*
 * Midi output driver that forwards each outgoing message's bytes to the midi controller for one
 * daisy-chain position. The base driver is given the port's network index and the trace source,
 * and SendMessageToHardware is the override that performs the send.
 */
using System;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.SolraLor;
using PRIRORA.TalbeVik.IO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.MidiIO;

namespace RouterCard
{
    /// <summary>
    /// Represent midi output port (hardware out from router)
    /// </summary>
    sealed class NetworkSetConditionInfo : PRIRORA.MidiIO.OutputDriverBase
    {
        readonly DeviceIO deviceIO;
        readonly MidiController midiController;
        /// <summary>
        /// Defaults to 0, so messages go to daisy-chain index 0 until this is set.
        /// </summary>
        int daisyChainIndex;

        public NetworkSetConditionInfo(DeviceIO deviceIO, MidiController midiController, SeverityTraceSource trace)
            : base(deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
            this.midiController = midiController;
        }

        public DeviceIO SaveRegistry
        {
            get { return deviceIO; }
        }

        /// <summary>
        /// Drawer index to which midi is sent
        /// </summary>
        internal int DaisyChainIndex
        {
            get { return daisyChainIndex; }
            set { daisyChainIndex = value; }
        }

        /// <summary>
        /// A null message is dropped silently, and a message whose byte array is null is dropped
        /// with a warning trace. The verbose trace is written only after SendData returns.
        /// </summary>
        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            if (midiMessage == null)
                return;
            byte[] actualMessage = midiMessage.Message;

            if (actualMessage == null)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning,
                    0, "SendMessageToHardware: empty message");
                return;
            }

            midiController.SendData(actualMessage, DaisyChainIndex);

            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }
}
