namespace PRIRORA.DawControl
{
    using System.Collections.Generic;
    using System.Linq;

    using NetworkTypes;

    using MidiUtilsLib;

    using MidiV2 = PRIRORA.MidiUtilsLib.MidiV2;

    using UtilsLib;

    using global::DawControl;

    /// <summary>
    /// Represents a MIDI SysEx message intended to be sent/received by DAWs.
    /// This message encapsulates version 1 and 2 MIDI SysEx messages.
    /// </summary>
    public class McuDawSysExMessage: DawSysExMessage
    {
        /// <summary>
        /// Defines whether the message is from the master to the daw.
        /// If false this is a message from the daw to the master.
        /// </summary>
        private readonly bool isMaster;
        /// <summary>
        /// The type of DAW the message originated from/or is destined to.
        /// </summary>
        private readonly DawType dawType;

        private const int SysExHeaderLength = 0;
 


        /// <summary>
        /// Initialises a new instance of the <see cref="McuDawSysExMessage"/> class.
        /// </summary>
        /// <param name="sysExPayload">System exclusive payload.</param>
        /// <param name="msgId">Message ID.</param>
        /// <param name="isMaster">If true, this is a message from the master to the daw.</param>
        /// <param name="dawType">The type of DAW to which this message will be sent, or from which this message originated.</param>
        public McuDawSysExMessage(byte[] sysExPayload, byte msgId, bool isMaster, DawType dawType)
            : base(sysExPayload, msgId)
        {
            this.isMaster = isMaster;
            this.dawType = dawType;
        }

        /// <summary>
        /// Generates the bytes that make up a SysEx message for transmission.
        /// </summary>
        /// <returns>
        /// Array of bytes that make up a single SysEx message.
        /// </returns>
        public override byte[] ToBinary()
        {
            // The protocol version is read from shared MidiUtils state on every call, so the same
            // message can encode differently if that setting changes between calls.
            if (MidiUtils.MidiVersion == MidiUtils.MidiProtocolVersion.VersionOne)
            {
                return BinaryMidiV1();
            }
            else if (MidiUtils.MidiVersion == MidiUtils.MidiProtocolVersion.VersionTwo)
            {
                return BinaryMidiV2();
            }
            else
            {
                throw new System.InvalidOperationException(
                    string.Format(
                        "MIDIVersion {0} not supported.",
                        MidiUtils.MidiVersion));
            }
        }

        private byte[] BinaryMidiV1()
        {
            // The header is built from the direction and DAW type, then the payload is appended
            // after it before the whole message is enclosed.
            var sysExBytes = McuUtilities.CreateMessage(isMaster, dawType, this.SysExMessageId);
            sysExBytes.AddRange(this.Payload);
            return McuUtilities.CloseMessage(sysExBytes); ;
        }

        
        private byte[] BinaryMidiV2()
        {
            var umpSysExMessages = new List<byte[]>();

            // A payload of six bytes or fewer fits in one packet, so it is sent with COMPLETE
            // status and no START or END packets.
            var status = this.Payload.Count <= 6 ? MidiV2.UmpSysExStatus.Complete : MidiV2.UmpSysExStatus.Start;

            if (status == MidiV2.UmpSysExStatus.Complete)
            {
                var umpSysExMessage = MidiV2.UmpSysExMessageBuilder.MakeUmpSysExMessage(0, status, this.Payload.Count, 0, this.Payload);
                umpSysExMessages.Add(umpSysExMessage);

            }
            else
            {
                int payloadIndex = 0;

                // Strictly greater than six keeps at least one byte for the END packet; a 12-byte
                // payload gives START with bytes 0 to 5, then END with bytes 6 to 11.
                while ((this.Payload.Count - payloadIndex) > 6)
                {
                    byte[] umpSysExMessage = MidiV2.UmpSysExMessageBuilder.MakeUmpSysExMessage(
                        0,
                        status,
                        6,
                        payloadIndex,
                        this.Payload);
                    umpSysExMessages.Add(umpSysExMessage);
                    payloadIndex += 6;
                    // The status changes to CONTINUE only when more than six bytes still remain,
                    // so the packet before END stays START when only two packets are needed.
                    if (status == MidiV2.UmpSysExStatus.Start && this.Payload.Count - payloadIndex > 6)
                    {
                        status = MidiV2.UmpSysExStatus.Continue;
                    }
                    
                }

                var payloadBytesLeft = this.Payload.Count - payloadIndex;
                // The loop exits with one to six bytes left, so a remainder of exactly six reaches
                // this assertion; for example a 12-byte payload leaves six here.
                PriroraAssert.Assert(payloadBytesLeft >= 1 && payloadBytesLeft <= 6, "payloadBytesLeft should be between 1 and 6 only.");
                var umpSysExMessageLast = MidiV2.UmpSysExMessageBuilder.MakeUmpSysExMessage(
                    0,
                    MidiV2.UmpSysExStatus.End,
                    payloadBytesLeft,
                    payloadIndex,
                    this.Payload);
                umpSysExMessages.Add(umpSysExMessageLast);
            }

            // Packets are joined in order into one flat byte array, so the receiver sees START,
            // any CONTINUE packets, then END.
            return umpSysExMessages.SelectMany(x => x).ToArray();
        }
    }
}
