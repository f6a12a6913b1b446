using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Provides the ownership context of a Dante I/O device.
    /// </summary>
    internal abstract class DanteOwnershipContext : IOwnershipContext
    {
        /// <summary>
        /// Whether the local host is the owner of the associated Dante device.
        /// </summary>
        public abstract bool LocalHostIsOwner { get; }

        #region Irrelevant IOwnershipContext members

        /// <summary>
        /// These members throw because this context only answers LocalHostIsOwner; callers must not
        /// use it as a full ownership context.
        /// </summary>
        IEnumerable<Domain> IOwnershipContext.SubjectDomains { get { throw new NotSupportedException(); } }

        LocalOwnershipStateDeviceParameter IOwnershipContext.LocalOwnershipStateParameter { get { throw new NotSupportedException(); } }

        IEnumerable<PRIRORA.IODevice.Parameter.DeviceParameter> IOwnershipContext.ParametersSubjectToOwnership { get { throw new NotSupportedException(); } }

        #endregion
    }
}
