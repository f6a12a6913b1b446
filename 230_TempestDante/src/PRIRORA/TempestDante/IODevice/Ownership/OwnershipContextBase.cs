/*
 * Base for ownership contexts that only supply LocalHostIsOwner. The three interface members
 * implemented here throw NotSupportedException, so a caller such as AutomaticLocalOwnership, which
 * reads LocalOwnershipStateParameter, gets an exception unless a subclass implements that member
 * itself.
 */
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System.Collections.Generic;
using System;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
  internal abstract class OwnershipContextBase : IOwnershipContext
  {
    public abstract bool LocalHostIsOwner { get; }

    IEnumerable<Domain> IOwnershipContext.SubjectDomains
    {
      get => throw new NotSupportedException();
    }

    LocalOwnershipStateDeviceParameter IOwnershipContext.LocalOwnershipStateParameter
    {
      get => throw new NotSupportedException();
    }

    /// <summary>All of the parameters that are subject to ownership.</summary>
    IEnumerable<DeviceParameter> IOwnershipContext.ParametersSubjectToOwnership
    {
      get => throw new NotSupportedException();
    }
  }
}
