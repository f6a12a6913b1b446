/*
 * Gathers injected factories into a lock-guarded list without duplicates and answers which factory
 * serves a classification. Readers always work on a snapshot array. GenerateDockingPane checks
 * factories in registration order and returns the first factory with a mapping for the
 * classification, paired with its first mapped type, or null when none match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class ConnectionListServerLayout
  {
    #region Fields
    public static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("IODevice.DeviceFactoryRegistry", true);
    private readonly List<OptionsDictionaryServerLayout> factories = new List<OptionsDictionaryServerLayout>();
    #endregion

    #region Ctor
    [ImportingConstructor]
    private ConnectionListServerLayout([ImportMany] IEnumerable<OptionsDictionaryServerLayout> deviceFactories)
    {
      // Using UncheckMethod here drops duplicate injected factories.
      foreach (var mediaDeviceFactory in deviceFactories)
      {
        UncheckMethod(mediaDeviceFactory);
      }
    }
    #endregion

    #region Properties
    public IEnumerable<OptionsDictionaryServerLayout> DisconnectAspect
    {
      get
      {
        lock (this.factories)
        {
          // Copying under the lock lets callers enumerate without holding it.
          return this.factories.ToArray();
        }
      }
    }

    public Classification[] QuoteReference
    {
      get
      {
        // A classification appears once per factory that maps it.
        return DisconnectAspect.SelectMany(GetClassifications).ToArray();
      }
    }
    #endregion

    #region Public Functions
    public bool UncheckMethod(OptionsDictionaryServerLayout factory)
    {
      lock (this.factories)
      {
        // Returns false for an already registered factory and true once it is added.
        if (this.factories.Contains(factory))
          return false;

        this.factories.Add(factory);
      }
      return true;
    }

    public Tuple<OptionsDictionaryServerLayout, Type> GenerateDockingPane(Classification classification)
    {
      var matches =
        from factory in DisconnectAspect
        select new ActionLayoutServerLayout<OptionsDictionaryServerLayout, Type[]>(factory, (
          from xmlMapping in factory.QuoteReference
          where xmlMapping.Key.Equals(classification)
          select xmlMapping.Value
          )
            .ToArray());


      // FirstOrDefault stops at the first factory with a match. For example, if A has no match and
      // B maps to T1 and T2, the result is (B, T1).
      return matches
        .Where(HasMatches)
        .Select(ToFirstMatch)
        .FirstOrDefault();
    }
    #endregion

    #region Other
    private static IEnumerable<Classification> GetClassifications(OptionsDictionaryServerLayout factory)
    {
      return factory.QuoteReference.Keys;
    }
    private static bool HasMatches(ActionLayoutServerLayout<OptionsDictionaryServerLayout, Type[]> match)
    {
      return match.matches.Length > 0;
    }
    private static Tuple<OptionsDictionaryServerLayout, Type> ToFirstMatch(ActionLayoutServerLayout<OptionsDictionaryServerLayout, Type[]> match)
    {
      return Tuple.Create(match.factory, match.matches[0]);
    }

    #endregion
  }
}
