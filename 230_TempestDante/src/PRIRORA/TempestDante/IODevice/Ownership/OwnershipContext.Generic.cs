/*
 * Supplies ownership information for one device using enum attributes on the parameter-id type:
 * the entries marked SubjectToOwnership and the first entry marked ProvidesLocalOwnershipState.
 * Parameters are fetched on demand through a lookup delegate passed to the constructor. Disposing
 * clears that delegate and the domain array. After that the parameter properties throw
 * ObjectDisposedException and SubjectDomains returns an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
  public sealed class OwnershipContext<TParameterId>
  : IDisposable, IOwnershipContext
  where TParameterId : struct
  {
    private Domain[] _subjectDomains;
    private Func<TParameterId, DeviceParameter> _getParameter;

    /// <summary>
    /// Computed once per enum type; entries whose attribute lookup gave null are left out.
    /// </summary>
    private static readonly HashSet<TParameterId> _parametersSubjectToOwnership = new HashSet<TParameterId>(
        from pair in AttributeHelpers.GetFromEnumEntries<TParameterId, SubjectToOwnershipAttribute>()
        where pair.Value != null
        select pair.Key
      );

    private static readonly TParameterId _localOwnershipParameterId;

    static OwnershipContext()
    {
      try
      {
        // First throws InvalidOperationException when no entry carries the attribute; that is
        // caught, and the id keeps the default value of TParameterId.
        _localOwnershipParameterId = AttributeHelpers.GetFromEnumEntries<TParameterId, ProvidesLocalOwnershipStateAttribute>()
          .First(pair => pair.Value != null)
          .Key;
      }
      catch (InvalidOperationException)
      {
        // no ownership states to offer
      }
    }

    public OwnershipContext(IEnumerable<Domain> subjectDomains, Func<TParameterId, DeviceParameter> getParameter)
    {
      _getParameter = getParameter;
      // Copied into an array, so later changes to the source sequence don't show here.
      _subjectDomains = subjectDomains.ToArray();
    }

    public bool LocalHostIsOwner
    {
      get
      {
        // Only LocalHost counts as local ownership.
        return this.LocalOwnershipStateParameter.FormattedValue == OwnershipState.LocalHost;
      }
    }

    public IEnumerable<Domain> SubjectDomains
    {
      get
      {
        var subjectDomains = _subjectDomains;
        return subjectDomains ?? Enumerable.Empty<Domain>();
      }
    }

    public LocalOwnershipStateDeviceParameter LocalOwnershipStateParameter
    {
      get
      {
        var getParam = _getParameter;
        if (getParam == null)
          throw new ObjectDisposedException("OwnershipContext");

        // Note: dynamic dispatch isn't possible here. Hence the casting.
        return getParam(_localOwnershipParameterId) as LocalOwnershipStateDeviceParameter;
      }
    }

    public IEnumerable<DeviceParameter> ParametersSubjectToOwnership
    {
      get
      {
        var getParam = _getParameter;
        if (getParam == null)
          throw new ObjectDisposedException("OwnershipContext");

        // The Select is lazy and keeps the delegate read here, so each enumeration fetches the
        // parameters again.
        return _parametersSubjectToOwnership.Select(getParam);
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }

    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        _subjectDomains = null;
        _getParameter = null;
      }
    }
  }
}
