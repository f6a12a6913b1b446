/*
 * Abstract base that implements ISpecifiesLocalHostEnvironment explicitly; LocalHostId and
 * SampleRateStatus both throw NotSupportedException and are reachable only through the interface.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using System;

    internal abstract class SelectionHelperBuilderType : ISpecifiesLocalHostEnvironment
    {
        protected SelectionHelperBuilderType()
        {
        }

        HostID ISpecifiesLocalHostEnvironment.LocalHostId
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
