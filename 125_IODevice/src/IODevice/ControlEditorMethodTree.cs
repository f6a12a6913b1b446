/*
 * Abstract base that explicitly implements ISpecifiesLocalHostEnvironment; LocalHostId and
 * SampleRateStatus are reachable only through the interface, and both throw NotSupportedException.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
    internal abstract class ControlEditorMethodTree : ISpecifiesLocalHostEnvironment
    {
        protected ControlEditorMethodTree()
        {
        }

        HostID ISpecifiesLocalHostEnvironment.LocalHostId => throw new NotSupportedException();

        SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus => throw new NotSupportedException();
    }
}
