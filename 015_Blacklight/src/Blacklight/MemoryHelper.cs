using System;
using PRIRORA.IODevice;

namespace Blacklight
{
    /// <summary>
    ///   Just a placeholder to stop null derefs etc</summary>
    internal abstract class MemoryHelper : PRIRORA.Blacklight.IBlacklightEnvironment
    {
        /// <summary>
        /// Accessing SampleRateStatus through this type always throws NotSupportedException.
        /// </summary>
        protected MemoryHelper()
        { }

        SampleRateStatus PRIRORA.Blacklight.IBlacklightEnvironment.SampleRateStatus => throw new NotSupportedException();
    }
}
