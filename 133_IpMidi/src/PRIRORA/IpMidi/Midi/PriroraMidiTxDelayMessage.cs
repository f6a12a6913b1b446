/*
 * Marker message holding a delay value, exposed by DelayDuration, that is not meant to be encoded:
 * ToBinary asserts and returns one shared zero-length array. EqTo therefore compares delays
 * instead of bytes, and no other message type ever matches.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.IpMidi.Midi
{
    public class PriroraMidiTxDelayMessage : MidiMessage
    {
        private readonly int delayToProcess;

        public PriroraMidiTxDelayMessage(int msDelay) : base(MidiMsgId.PriroraTxDelay)
        {
            delayToProcess = msDelay;
        }


        private static readonly byte[] emptyByteArray = new byte[0];


        public int DelayDuration
        {
            get
            {
                return delayToProcess;
            }
        }


        /// <summary>
        /// Compared by delay, since the marker has no encoded bytes to compare.
        /// </summary>
        public override bool EqTo(MidiMessage other)
        {
            return other is PriroraMidiTxDelayMessage otherDelay && otherDelay.delayToProcess == delayToProcess;
        }


        public override byte[] ToBinary()
        {
            PriroraAssert.Assert(false, "PriroraMidiTxDelayMessage shouldn't be sent");
            return emptyByteArray;
        }
    }
}
