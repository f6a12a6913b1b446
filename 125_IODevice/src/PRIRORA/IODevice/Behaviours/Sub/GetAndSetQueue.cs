/*
 * Abstract base that implements ISpecifiesLocalHostEnvironment explicitly, so its two members can
 * be reached only through an interface reference.
 */
using System;

using PRIRORA.IODevice.Parameter;


namespace PRIRORA.IODevice.Behaviours.Sub
{
    // class GetAndSetQueue

    internal abstract class GetAndSetQueue : ISpecifiesLocalHostEnvironment
    {
        protected GetAndSetQueue()
        {
        }

        /// <summary>
        /// Reading either interface member throws NotSupportedException.
        /// </summary>
        SolraLor.HostID ISpecifiesLocalHostEnvironment.LocalHostId => throw new NotSupportedException();

        SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus => throw new NotSupportedException();
    }
}
