using System;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
    class PackageInfo:EventArgs
    {
        /// <summary>
        /// The state is stored as given; no default is set, so it is null until assigned.
        /// </summary>
        private ConditionStream channelState;
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageInfo"/> class.
        /// </summary>
        public PackageInfo()
        {
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public ConditionStream ChannelState { get { return channelState; } set { channelState = value; } }
    }
}
