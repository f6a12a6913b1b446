/*
 * Holds the settings of one effects rack: its type, block count, channel mode and format. Setting
 * the channel mode also stores how many legs that mode has, and GetNumLegsPerBlock divides that
 * leg count evenly among the blocks.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.Effects
{
    public class RackEffect
    {
        public RackEffect()
        {
        }

        public EffectsRackType RackType
        {
            get
            {
                return rackType;
            }
            set
            {
                rackType = value;
                // Choosing NoType clears the block count, channel mode and format. Assigning them
                // afterwards can set them again.
                if (rackType == EffectsRackType.NoType)
                {
                    numBlocks = 0;
                    channelMode = ChannelModes.None;
                    formatId = null;
                }
            }
        }

        public int NumBlocks
        {
            get
            {
                return numBlocks;
            }
            set
            {
                numBlocks = value;
            }
        }

        public ChannelModes ChannelMode
        {
            get
            {
                return channelMode;
            }
            set
            {
                channelMode = value;
                // numLegs is written only here, so the per-block figure follows whatever was last
                // assigned through this setter.
                numLegs = ChannelModesUtilities.GetNumLegs(channelMode);
            }
        }

        public FormatId FormatId
        {
            get
            {
                return formatId;
            }
            set
            {
                formatId = value;
            }
        }

        public string ChannelModeDescription
        {
            get
            {
                return ChannelModesUtilities.GetChannelModeDescription(channelMode);
            }
        }

        public int GetNumLegsPerBlock()
        {
            // Integer division: for example, 6 legs over 2 blocks gives 3, and 5 legs over 2
            // blocks gives 2. Zero blocks returns 0 instead of dividing by zero.
            return (numBlocks != 0) ? (numLegs / numBlocks) : 0;
        }

        private EffectsRackType rackType;
        private int numBlocks;
        private ChannelModes channelMode;
        /// <summary>
        /// Derived from the channel mode and not settable on its own.
        /// </summary>
        private int numLegs;
        private FormatId formatId;
    }

}
