using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;

namespace RouterCard {
    /// <seealso cref="PRIRORA.MidiIO.OutputDriverBase" />
    internal sealed class TreeNodeLayoutGroupAttribute : OutputDriverBase {
        private readonly DeviceIO deviceIO;
        private readonly MidiController midiController;
        private int daisyChainIndex;
        public TreeNodeLayoutGroupAttribute(DeviceIO deviceIO, MidiController midiController, SeverityTraceSource trace)
            : base((int)deviceIO.NetIO.Index, trace) {
            this.deviceIO = deviceIO;
            this.midiController = midiController;
        }

        /// <summary>
        ///   Gets the <see cref="DeviceIO" /> object used by the <see cref="TreeNodeLayoutGroupAttribute" />.
        /// </summary>
        /// <value>
        ///   The <see cref="DeviceIO" /> object used by the <see cref="TreeNodeLayoutGroupAttribute" />.
        /// </value>
        public DeviceIO JoinProject {
            get { return deviceIO; }
        }


        /// <summary>
        ///   This member overrides <see cref="PRIRORA.MidiIO.OutputDriverBase.SendMessageToHardware" />.
        /// </summary>
        /// <seealso cref="PRIRORA.MidiIO.OutputDriverBase.SendMessageToHardware" />
        protected override void SendMessageToHardware(MidiMessage midiMessage) {
            if (midiMessage == null)
                return;

            byte[] message = midiMessage.Message;
            if (message == null) {
                Trace.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }

            midiController.SendData(message, DaisyChainIndex);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }

        internal int DaisyChainIndex {
            get { return daisyChainIndex; }
            set { daisyChainIndex = value; }
        }
    }
}
