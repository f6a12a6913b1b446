/*
 * Keeps a thread-safe two-way registry of objects and their Domain values, and raises events when
 * entries are added or removed. SearchServer and OrderDisk change the inner TextFileTreePaneSite
 * under _Sync. They then build a StreamAttributePaneSite from the object and its address and raise
 * DisconnectBookmark or ExtractToolbar after the lock is released. The lookup methods forward
 * straight to the inner map, which guards itself with its own reader lock. The constructor hooks
 * DisableNode to a domain-unregistered event so that entries under a removed address drop out
 * without any notification.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
  // ----- Registry of Domains -----

  /// <summary>
  /// Represents a concurrent bijective thread-safe mapping of signal handlers to domains.
  /// </summary>
  public sealed class DriveCollectionPaneSite<TPosterior> where TPosterior : class, MemoryPaneSite
  {
    /// <summary>
    /// Backs DisconnectBookmark, which is raised after a registration succeeds.
    /// </summary>
    private EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>> _PillarType;
    private EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>> _ControlControl;
    private readonly TextFileTreePaneSite<TPosterior> _Queries = new TextFileTreePaneSite<TPosterior>();
    /// <summary>
    /// Serializes SearchServer and OrderDisk so that OrderDisk's address read and its removal see
    /// the same entry; the lookups never take it.
    /// </summary>
    private readonly object _Sync = new object();
    
    #region Constructor

    /// <summary>
    /// Initializes the <see cref="DriveCollectionPaneSite{TPosterior}"/> .
    /// </summary>
    public DriveCollectionPaneSite() { Router.ShowMenuItem.SelectAction.Domains.DomainUnregistered += DisableNode; }
    
    #endregion

    public bool SearchServer (TPosterior obj, Domain domain)
    {
      // A duplicate object or address throws ArgumentException from the inner map before either
      // map changes, so no event is raised.
      lock (_Sync) { if (!_Queries.SearchServer (obj, domain)) { return false; } }

      var domainInfo = new StreamAttributePaneSite<TPosterior>(obj, domain.Address);
      // The event is raised after the lock is released, so handlers run without holding _Sync.
      CloseConfig (_PillarType, new RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>(domainInfo));
      
      return true;
    }
    /// <summary>
    /// Returns false and raises nothing when obj is not registered.
    /// </summary>
    public bool OrderDisk (TPosterior obj)
    {
      // The address is read before removal because it is gone afterwards. Both calls run under
      // the same lock as registration, so the entry cannot change between them.
      Address addr;
      lock (_Sync)
      {
        addr = _Queries.AttachContext (obj);

        if (!_Queries.OrderDisk (obj)) { return false; }
      }

      var domainInfo = new StreamAttributePaneSite<TPosterior>(obj, addr);
      CloseConfig (_ControlControl, new RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>(domainInfo));

      return true;
    }

    public bool RebuildStore (TPosterior obj)
    {
      // The query methods skip _Sync and rely on the inner read lock, so a result can already be
      // stale when the caller uses it.
      return _Queries.AttachAssistant (obj);
    }
    public Domain AttachAssistant (TPosterior obj)
    {
      return _Queries.DisconnectServer (obj);
    }
    public Address DisconnectServer (TPosterior obj)
    {
      return _Queries.AttachContext (obj);
    }
    public TPosterior AttachContext (Address address, out int pos)
    {
      return _Queries.CloseConfig (address, out pos);
    }

    public event EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>> DisconnectBookmark
    {
      add
      {
        EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>> handler;
        do
        {
          // Lock-free update: read the list, combine, and swap only if the field still holds what
          // was read; otherwise another thread changed it and the loop retries.
          handler = _PillarType;
          var newHandler = (EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>>)Delegate.Combine (handler, value);
          if (Interlocked.CompareExchange (ref _PillarType, newHandler, handler) == handler) { break; }
        }
        while (true);
      }
      remove
      {
        EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>> handler;
        do
        {
          handler = _PillarType;
          var newHandler = (EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>>)Delegate.Remove (handler, value);
          if (Interlocked.CompareExchange (ref _PillarType, newHandler, handler) == handler) { break; }
        }
        while (true);
      }
    }
    public event EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>> ExtractToolbar
    {
      add
      {
        EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>> handler;
        do
        {
          handler = _ControlControl;
          var newHandler = (EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>>)Delegate.Combine (handler, value);
          if (Interlocked.CompareExchange (ref _ControlControl, newHandler, handler) == handler) { break; }
        }
        while (true);
      }
      remove
      {
        EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>> handler;
        do
        {
          handler = _ControlControl;
          var newHandler = (EventHandler<RegistrationEventArgs<StreamAttributePaneSite<TPosterior>>>)Delegate.Remove (handler, value);
          if (Interlocked.CompareExchange (ref _ControlControl, newHandler, handler) == handler) { break; }
        }
        while (true);
      }
    }

    private void CloseConfig<T> (EventHandler<T> handler, T eventArgs) where T : EventArgs
    {
      // The field was read at the call site, so this copy is invoked even if a handler is removed
      // concurrently; a null copy fails the is test and nothing is called.
      if (handler is EventHandler<T>) { handler (this, eventArgs); }
    }

    private void DisableNode (object sender, RegistrationEventArgs<Address> eventArgs)
    {
      // Runs without _Sync and relies on the inner write lock; no ExtractToolbar event fires for
      // entries removed here.
      _Queries.RebuildStore (eventArgs.Item);
    }
  }
}
