namespace PRIRORA.Blacklight
{
#region USING_DIRECTIVES

using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

#endregion

    /// <summary>
    ///     Provides additional data for adding/removing Blacklight audio streams to/from a DSP core.
    /// </summary>
    public class BlacklightDeviceTypeEventArgs : EventArgs
    {
        #region READ-ONLY FIELDS

        /// <summary>
        ///     The environment redundancy rank.
        /// </summary>
        private readonly RedundancyRank environmentRedundancyRank;

        /// <summary>
        ///     Index of the blacklight port.
        /// </summary>
        private readonly int blacklightPortIndex;

        /// <summary>
        /// The device type.
        /// </summary>
        private readonly BlacklightDeviceType deviceType;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="BlacklightDeviceTypeEventArgs"/> class.
        /// </summary>
        /// <param name="environmentRedundancyRank">The environment redundancy rank.</param>
        /// <param name="blacklightPortIndex">Index of the blacklight port.</param>
        /// <param name="deviceType">Type of the device.</param>
        public BlacklightDeviceTypeEventArgs(
            RedundancyRank environmentRedundancyRank, 
            int blacklightPortIndex, 
            BlacklightDeviceType deviceType)
        {
            this.environmentRedundancyRank = environmentRedundancyRank;
            this.blacklightPortIndex = blacklightPortIndex;
            this.deviceType = deviceType;
        }

        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        ///     Gets the object that represents the redundancy rank on the host environment.
        /// </summary>
        public RedundancyRank EnvironmentRedundancyRank
        {
            get
            {
                return this.environmentRedundancyRank;
            }
        }

        /// <summary>
        ///     Gets the index of the blacklight port.
        /// </summary>
        /// <value>The index of the blacklight port.</value>
        public int BlacklightPortIndex
        {
            get
            {
                return this.blacklightPortIndex;
            }
        }

        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public BlacklightDeviceType DeviceType
        {
            get
            {
                return this.deviceType;
            }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        ///     Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        /// <seealso cref="M:System.Object.ToString()" />
        public override string ToString()
        {
            return string.Format(
                "{0} at index {1} on DSP core {2}", 
                this.DeviceType, 
                this.BlacklightPortIndex, 
                this.EnvironmentRedundancyRank);
        }

        #endregion
    }
}
