/*
 * Holds a one-to-one mapping between objects and Domain values in two dictionaries, object to
 * domain and address to object, which every method keeps in step under one ReaderWriterLockSlim.
 * Writers take the write lock and readers take the read lock. Because recursion is disabled, no
 * method may call another of these methods while it holds the lock. Lookups by address can fall
 * back to a nesting address and report a position.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Represents a bijective set which maps active address spaces to pane sites.
  /// </summary>
  internal sealed class TextFileTreePaneSite<TObservation>
	  where TObservation : class
  {

		#region Properties

		/// <summary>
    /// Guards access to both maps.
    /// </summary>
    private readonly ReaderWriterLockSlim _SecurityReportBuilder = new ReaderWriterLockSlim (LockRecursionPolicy.NoRecursion);
    /// <summary>
    /// Maps objects to their domains.
    /// </summary>
    private readonly Dictionary<TObservation, Domain> _AlgorithmsGroup = new Dictionary<TObservation, Domain> ();
    /// <summary>
    /// Maps domain addresses to objects.
    /// </summary>
		private readonly Dictionary<Address, TObservation> _SplitTwoSpeedComponentsAction = new Dictionary<Address, TObservation> ();
		
    #endregion

		#region Methods

		/// <summary>
		/// Adds both directions under one write lock. A duplicate object throws ArgumentException.
		/// A duplicate address throws too, before either map changes. It never returns false.
		/// </summary>
		public bool SearchServer (TObservation obj, Domain domain)
		{
      _SecurityReportBuilder.EnterWriteLock ();
      try
      {
        if (_AlgorithmsGroup.ContainsKey(obj)) { throw new ArgumentException("Key is already present in collection", "key"); }
        if (_SplitTwoSpeedComponentsAction.ContainsKey(domain.Address)) { throw new ArgumentException("Address is already present in collection", "domain"); }
        _AlgorithmsGroup.Add(obj, domain);
        _SplitTwoSpeedComponentsAction.Add(domain.Address, obj);
        return true;
      }
      finally { _SecurityReportBuilder.ExitWriteLock (); }
				
		}
		
		/// <summary>
		/// Returns false for an unknown object; otherwise it removes the object entry and the
		/// reverse entry for its domain's address.
		/// </summary>
		public bool OrderDisk (TObservation obj)
		{
      _SecurityReportBuilder.EnterWriteLock ();
      try
      {
        if (!_AlgorithmsGroup.TryGetValue(obj, out Domain domain)) { return false; }
        _AlgorithmsGroup.Remove(obj);
        _SplitTwoSpeedComponentsAction.Remove(domain.Address);
        return true;
      }
      finally { _SecurityReportBuilder.ExitWriteLock (); }
		}

    public void RebuildStore (Address domainAddress)
		{
      _SecurityReportBuilder.EnterWriteLock ();
      try
      {
        // ToArray copies the matches first, because removing from a Dictionary while enumerating
        // it throws. Every entry whose address passes domainAddress.EqualsOrNests is dropped from
        // both maps.
        var matches = _SplitTwoSpeedComponentsAction.Where(item => domainAddress.EqualsOrNests(item.Key)).ToArray();
        foreach (var obj in matches)
        {
          _AlgorithmsGroup.Remove (obj.Value);
          _SplitTwoSpeedComponentsAction.Remove (obj.Key);
        }
      }
      finally { _SecurityReportBuilder.ExitWriteLock (); }
		}

    public bool AttachAssistant (TObservation obj)
    {
      _SecurityReportBuilder.EnterReadLock ();
      try { return _AlgorithmsGroup.ContainsKey (obj); }
      finally { _SecurityReportBuilder.ExitReadLock (); }
    }

    public Domain DisconnectServer (TObservation obj)
    {
      _SecurityReportBuilder.EnterReadLock ();
      // An unknown object returns null.
      try { return _AlgorithmsGroup.TryGetValue (obj, out Domain domain) ? domain : null; }
      finally { _SecurityReportBuilder.ExitReadLock (); }
    }

    public Address AttachContext (TObservation obj)
    {
      _SecurityReportBuilder.EnterReadLock ();
      // An unknown object yields Address.FullyMasked rather than null.
      try { return _AlgorithmsGroup.TryGetValue (obj, out Domain domain) ? domain.Address : Address.FullyMasked; }
      finally { _SecurityReportBuilder.ExitReadLock (); }
    }

    /// <summary>
    /// Looks an object up by address; pos stays 0 unless a Core address falls back to its nester.
    /// </summary>
    public TObservation CloseConfig (Address address, out int pos)
    {
      pos = 0;
      TObservation obj;

      _SecurityReportBuilder.EnterReadLock ();

      try
      {
        switch (address.QualifiedTo)
        {
          case DomainField.Process: return _SplitTwoSpeedComponentsAction.TryGetValue(address, out obj) ? obj : null;
          case DomainField.Core:
            // An exact match wins and leaves pos at 0. Otherwise pos becomes Component minus one,
            // so Component 3 gives pos 2, and the lookup retries with the address from
            // CreateNester.
            if (_SplitTwoSpeedComponentsAction.TryGetValue (address, out obj)) { return obj; }

            pos = address.Component - 1;
            var nested = address.CreateNester ();

            return _SplitTwoSpeedComponentsAction.TryGetValue (nested, out obj) ? obj : null;
          // Any other qualification returns null with pos 0.
          default:
            pos = 0;
            return null;
        }
      }
      finally { _SecurityReportBuilder.ExitReadLock (); }
    }

		#endregion

  }
}
