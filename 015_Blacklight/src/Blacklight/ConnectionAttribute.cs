/*
 * Base for IBlacklightEnvironment whose explicit SampleRateStatus getter always throws
 * NotSupportedException.
 */
using System;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;

namespace Blacklight
{
    /// <summary>
    /// A mockable version of <see cref="IBlacklightEnvironment"/>.
    /// </summary>
    internal abstract class ConnectionAttribute : IBlacklightEnvironment
    {
        protected ConnectionAttribute()
        {
        }

        /// <summary>
        /// Being explicit, this getter can't be overridden, so a derived class must reimplement the
        /// interface to supply a status.
        /// </summary>
        SampleRateStatus IBlacklightEnvironment.SampleRateStatus
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
