/*
 * Abstract base implementing IBlacklightEnvironment, where reading SampleRateStatus through that
 * interface always throws NotSupportedException.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace Blacklight
{
    internal abstract class DiskSerializer : IBlacklightEnvironment
    {
        protected DiskSerializer()
        {
        }

        SampleRateStatus PRIRORA.Blacklight.IBlacklightEnvironment.SampleRateStatus
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
