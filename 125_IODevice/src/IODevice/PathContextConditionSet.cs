using System;
using System.Xml.Serialization;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Base class whose local host environment members are not supported.
    /// </summary>
    abstract class PathContextConditionSet : ISpecifiesLocalHostEnvironment
    {
        /// <summary>Prevents external access. Infrastructure only!</summary>
        protected PathContextConditionSet()
        {
        }

        /// <summary>Gets the local host id.</summary>
        HostID ISpecifiesLocalHostEnvironment.LocalHostId
        {
            // Reachable only through an ISpecifiesLocalHostEnvironment reference, because the
            // member is implemented explicitly; any such read always throws.
            get { throw new NotSupportedException(); }
        }

        /// <summary>Gets the sample rate status.</summary>
        SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus
        {
            // Same rule as the host id: this getter always throws, so derived classes that need it
            // must not rely on this base.
            get { throw new NotSupportedException(); }
        }
    }
}
