using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Serves as the base for a specialized implementation of <see cref="IOwnershipContext"/> for Dante devices whose
    /// device support libraries do not yet provide one.
    /// </summary>
    internal abstract class ClientEventArgsActivityService : IOwnershipContext
    {
        /// <summary>
        /// Only this member is real; the other IOwnershipContext members throw
        /// NotSupportedException, so callers of this type must use LocalHostIsOwner alone.
        /// </summary>
        public abstract bool LocalHostIsOwner { get; }

        IEnumerable<Domain> IOwnershipContext.SubjectDomains
        {
            get { throw new NotSupportedException(); }
        }

        LocalOwnershipStateDeviceParameter IOwnershipContext.LocalOwnershipStateParameter
        {
            get { throw new NotSupportedException(); }
        }

        IEnumerable<DeviceParameter> IOwnershipContext.ParametersSubjectToOwnership
        {
            get { throw new NotSupportedException(); }
        }
    }
}
