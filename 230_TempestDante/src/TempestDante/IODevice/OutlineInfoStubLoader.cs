/*
 * Abstract ownership context that leaves only LocalHostIsOwner to subclasses; the other three
 * IOwnershipContext members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Routing.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.Metering;
using PRIRORA.SolraLor;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Provides default members for types that want to implement
    /// <see cref="IOwnershipContext"/>.
    /// </summary>
    internal abstract class OutlineInfoStubLoader : IOwnershipContext
    {
        protected OutlineInfoStubLoader()
        {
        }

        /// <summary>
        /// These explicit members are reachable only through the interface and throw on every
        /// access. Callers of a subclass that keeps them must not read the subject domains, the
        /// ownership state parameter or the parameters subject to ownership.
        /// </summary>
        IEnumerable<Domain> IOwnershipContext.SubjectDomains
        {
            get { throw new NotSupportedException(); }
        }

        LocalOwnershipStateDeviceParameter IOwnershipContext.LocalOwnershipStateParameter
        {
            get { throw new NotSupportedException(); }
        }

        public abstract bool LocalHostIsOwner { get; }

        IEnumerable<global::IODevice.LineSiteRegistryTree> IOwnershipContext.ParametersSubjectToOwnership
        {
            get { throw new NotSupportedException(); }
        }
    }
}
