namespace PRIRORA.TempestDante.IODevice
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    /// <summary>
    /// <see cref="IOwnershipContext"/> that only reports whether the local host is owner; its other members are not supported.
    /// </summary>
    internal abstract class OwnershipContextBase : IOwnershipContext
    {
        #region  Methods

        IEnumerable<Domain> IOwnershipContext.SubjectDomains
            => throw new System.NotSupportedException();

        LocalOwnershipStateDeviceParameter IOwnershipContext.LocalOwnershipStateParameter
            => throw new System.NotSupportedException();

        IEnumerable<PRIRORA.IODevice.Parameter.DeviceParameter> IOwnershipContext.ParametersSubjectToOwnership
            => throw new System.NotSupportedException();

        public abstract bool LocalHostIsOwner { get; }
        #endregion
    }
}
