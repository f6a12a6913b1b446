/*
 * Holds a decoded unit change body: per-channel blocks, a selected channel, per-channel diff words
 * and eight single-byte state values. The constructor copies both arrays into new ones, so later
 * changes to the caller's arrays do not reach the message. The properties return the stored arrays
 * themselves, so writing through them does change it.
 */
using System;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public struct UnitChangeMessage
    {
        /// <summary>
        /// Both arrays must be non-null because their lengths are read. numberOfChannels is stored
        /// as given and is not compared with the array lengths; the parser passes 8 together with
        /// eight-element arrays.
        /// </summary>
        internal UnitChangeMessage(ushort numberOfChannels, UnitChannelBlock[] channelBlocks, uint selectedChannel,
            ushort[]channelDiffs, byte testLeds, byte nicStateA, byte nicStateB, byte pullUpDown, byte psuStateA, byte psuStateB, byte converterPllState, byte fpLocked)
        {
            this.numberOfChannels = numberOfChannels;
            this.channelBlocks = new UnitChannelBlock[channelBlocks.Length];
            channelBlocks.CopyTo(ChannelBlocks, 0);
            this.selectedChannel = selectedChannel;
            this.channelDiffs = new ushort[channelDiffs.Length];
            channelDiffs.CopyTo(ChannelDiffs, 0);
            this.testLeds = testLeds;
            this.nicStateA = nicStateA;
            this.nicStateB = nicStateB;
            this.pullUpDown = pullUpDown;
            this.psuStateA = psuStateA;
            this.psuStateB = psuStateB;
            this.converterPllState = converterPllState;
            this.fpLocked = fpLocked;
        }

        public ushort NumberOfChannels => numberOfChannels;
        /// <summary>
        /// In default(UnitChangeMessage) both array properties are null.
        /// </summary>
        public UnitChannelBlock[] ChannelBlocks => channelBlocks;
        public uint SelectedChannel => selectedChannel;
        public ushort[] ChannelDiffs => channelDiffs;

        public byte TestLeds => testLeds;
        public byte NicStateA => nicStateA;
        public byte NicStateB => nicStateB;
        public byte PullUpDown => pullUpDown;
        public byte PsuStateA => psuStateA;
        public byte PsuStateB => psuStateB;
        public byte ConverterPllState => converterPllState;
        public byte FpLocked => fpLocked;


        private readonly ushort numberOfChannels;
        private readonly UnitChannelBlock[] channelBlocks;
        private readonly uint selectedChannel;
        private readonly ushort[] channelDiffs;

        private readonly byte testLeds;
        private readonly byte nicStateA;
        private readonly byte nicStateB;
        private readonly byte pullUpDown;
        private readonly byte psuStateA;
        private readonly byte psuStateB;
        private readonly byte converterPllState;
        private readonly byte fpLocked;
    }
}
