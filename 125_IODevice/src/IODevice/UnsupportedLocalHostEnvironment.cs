/*
 * Base whose two explicit ISpecifiesLocalHostEnvironment members both throw NotSupportedException.
 * They are reached only through the interface, not through the class type.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    internal abstract class UnsupportedLocalHostEnvironment : ISpecifiesLocalHostEnvironment
    {
        protected UnsupportedLocalHostEnvironment() { }

        HostID ISpecifiesLocalHostEnvironment.LocalHostId => throw new NotSupportedException();
        SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus => throw new NotSupportedException();
    }
}
