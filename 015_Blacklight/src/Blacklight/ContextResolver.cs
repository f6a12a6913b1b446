/*
 * Abstract base for IBlacklightEnvironment whose explicit SampleRateStatus always throws
 * NotSupportedException when read.
 */
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using System;

namespace Blacklight
{
    internal abstract class ContextResolver : IBlacklightEnvironment
    {
        SampleRateStatus IBlacklightEnvironment.SampleRateStatus {
            get {
                throw new NotSupportedException();
            }
        }
    }
}
