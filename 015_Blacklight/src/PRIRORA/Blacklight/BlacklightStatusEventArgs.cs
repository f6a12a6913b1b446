namespace PRIRORA.Blacklight
{
#region USING_DIRECTIVES

using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

#endregion

    /// <summary>
    /// <see cref="BlacklightPortDriver"/> status notification event arguments.
    /// </summary>
    public class BlacklightStatusEventArgs : EventArgs
    {
        #region FIELD

        /// <summary>
        /// The DSP core redundancy rank.
        /// </summary>
        private RedundancyRank dspCoreRedundancyRank;

        /// <summary>
        /// The blacklight card index.
        /// </summary>
        private int blacklightCardIndex;

        /// <summary>
        /// The lower version.
        /// </summary>
        private uint lowerVersion;

        /// <summary>
        /// The upper version.
        /// </summary>
        private uint upperVersion;

        /// <summary>
        /// The device type.
        /// </summary>
        private BlacklightDeviceType deviceType;

        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Gets/sets the DSP core redundancy rank.
        /// </summary>
        public RedundancyRank DspCoreRedundancyRank
        {
            get
            {
                return this.dspCoreRedundancyRank;
            }

            set
            {
                this.dspCoreRedundancyRank = value;
            }
        }

        /// <summary>
        /// Gets/sets the blacklight card index.
        /// </summary>
        public int BlacklightCardIndex
        {
            get
            {
                return this.blacklightCardIndex;
            }

            set
            {
                this.blacklightCardIndex = value;
            }
        }

        /// <summary>
        /// Gets/sets the lower version.
        /// </summary>
        public uint LowerVersion
        {
            get
            {
                return this.lowerVersion;
            }

            set
            {
                this.lowerVersion = value;
            }
        }

        /// <summary>
        /// Gets/sets the upper version.
        /// </summary>
        public uint UpperVersion
        {
            get
            {
                return this.upperVersion;
            }

            set
            {
                this.upperVersion = value;
            }
        }

        /// <summary>
        /// Gets/sets the device type.
        /// </summary>
        public BlacklightDeviceType DeviceType
        {
            get
            {
                return this.deviceType;
            }

            set
            {
                this.deviceType = value;
            }
        }
        #endregion        
    }
}
