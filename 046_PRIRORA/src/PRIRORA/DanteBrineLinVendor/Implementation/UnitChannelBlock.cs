/*
 * Holds one channel's settings from a unit change message, decoded from a 16-byte wire block of
 * which the parser reads 11 bytes.
 */
namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public struct UnitChannelBlock
    {
        /// <summary>
        /// Gain and GainTrim are the only signed values. Gain and HwGain come from big-endian
        /// 16-bit fields; the rest come from single bytes taken as they stand.
        /// </summary>
        internal UnitChannelBlock(short gain, ushort hwGain, byte sourceZ, byte phantom, byte hpf, byte micPad,
            byte phase, sbyte gainTrim, byte enableTrim)
        {
            this.gain = gain;
            this.hwGain = hwGain;
            this.sourceZ = sourceZ;
            this.phantom = phantom;
            this.hpf = hpf;
            this.micPad = micPad;
            this.phase = phase;
            this.gainTrim = gainTrim;
            this.enableTrim = enableTrim;
        }

        public short Gain => gain;
        public ushort HwGain => hwGain;
        public byte SourceZ => sourceZ;
        public byte Phantom => phantom;
        public byte Hpf => hpf;
        public byte MicPad => micPad;
        public byte Phase => phase;
        public sbyte GainTrim => gainTrim;
        public byte EnableTrim => enableTrim;

        private readonly short gain;
        private readonly ushort hwGain;
        private readonly byte sourceZ;
        private readonly byte phantom;
        private readonly byte hpf;
        private readonly byte micPad;
        private readonly byte phase;
        private readonly sbyte gainTrim;
        private readonly byte enableTrim;
    }
}
