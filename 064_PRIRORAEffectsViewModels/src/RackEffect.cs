using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels
{
    /// <summary>
    /// Describes an effect placed in the rack: its type, block count, channel mode and I/O format.
    /// </summary>
    public class RackEffect
    {
        #region Backing Fields
        private EffectsRackType rackType;
        private int numBlocks;
        private ChannelModes channelMode;
        private int numLegs;
        private FormatId formatId;
        #endregion

        public RackEffect()
        {
        }

        #region Net Properties

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public EffectsRackType RackType
        {
            get
            {
                return rackType;
            }
            set
            {
                rackType = value;
                // Setting the type to NONE clears blocks, channel mode and format, but numLegs
                // keeps the value from the last ChannelMode set.
                if (rackType == EffectsRackType.NoType)
                {
                    numBlocks = 0;
                    channelMode = 0;
                    formatId = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of effect instances (which hence occupy the adjacent slots
        /// on the rack)
        /// </summary>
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

        /// <summary>
        /// Gets or sets the channel mode.
        /// </summary>
        /// <value>
        /// The channel mode.
        /// </value>
        public ChannelModes ChannelMode
        {
            get
            {
                return channelMode;
            }
            set
            {
                channelMode = value;
                // numLegs is derived only here, so assigning channelMode any other way would leave
                // the leg count stale.
                numLegs = ChannelModesUtilities.GetNumLegs(channelMode);
            }
        }

        /* The 'Format' refers to the audio format of each block of an Effect's I/O - this being
         * 'I/O Routing' on the effects rack GUI. Is shared between the blocks (assuming more
         * than one)
         */

        /// <summary>
        /// Gets or sets the format id.
        /// </summary>
        /// <value>
        /// The format id.
        /// </value>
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
        #endregion

        #region Additional Properties (non Net-Dependent)

        /* Simply passes through the channel mode description, with some parsing */
        /// <summary>
        /// Gets the channel mode description.
        /// </summary>
        /// <value>
        /// The channel mode description.
        /// </value>
        public string ChannelModeDescription
        {
            get
            {
                return ChannelModesUtilities.GetChannelModeDescription(channelMode);
            }
        }
           
        
        #endregion
        private void DisposeGroup()
        {
        }
        
        /// <summary>
        /// Gets the number legs per block.
        /// </summary>
        /// <returns></returns>
        public int GetNumLegsPerBlock()
        {
            // A zero block count returns 0 instead of dividing by zero. For example, 4 legs over 2
            // blocks gives 2 per block. Integer division drops any remainder.
            if (numBlocks != 0)
            {
                return numLegs / numBlocks;
            }
            else
            {
                return 0;
            }
        }
    }
}
