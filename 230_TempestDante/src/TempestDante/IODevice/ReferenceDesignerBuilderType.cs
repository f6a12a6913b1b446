/*
 * Abstract ownership context that leaves only LocalHostIsOwner to subclasses. Its three explicit
 * IOwnershipContext members always throw NotSupportedException, so reading them through the
 * interface fails unless a subclass reimplements them.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;


namespace PRIRORA.TempestDante.IODevice
{
	internal abstract class ReferenceDesignerBuilderType : IOwnershipContext
    {
        public abstract bool LocalHostIsOwner
        {
            get;
        }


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
