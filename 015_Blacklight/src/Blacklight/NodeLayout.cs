using System;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;

namespace Blacklight
{
    /// <summary>
    /// Flags unsupported operations and serves as a convenient base class helper.
    /// </summary>
    internal abstract class NodeLayout : IBlacklightEnvironment
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeLayout"/> class.
        /// </summary>
        protected NodeLayout()
        {
        }
        #endregion

        #region IBlacklightSampleRateStatus Members
        /// <inheritdoc/>
        SampleRateStatus IBlacklightEnvironment.SampleRateStatus
        {
            get
            {
                // Derived environments must supply the sample rate status themselves; this base
                // implementation always throws.
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
