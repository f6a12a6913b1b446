using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Routes between registered senders and receivers, keeping a monitoring object for each of them.
  /// </summary>
  /// <typeparam name="TSender">The type of the sending endpoints.</typeparam>
  /// <typeparam name="TReceiver">The type of the receiving endpoints.</typeparam>
  public abstract class DriveProviderAspectToken<TSender, TReceiver> : ResourceServiceAspectToken
      where TSender : class, StreamSerializerAspectToken
      where TReceiver : class, StreamSerializerAspectToken
  {
      /// <summary>
      /// The registrations of the senders and receivers handled.
      /// </summary>
      private readonly DockingPaneDictionaryAspectToken<TSender, TReceiver> session;

      /// <summary>
      /// Reader/Writer lock used to protect <see cref="receivers"/> and <see cref="senders"/>.
      /// </summary>
      private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim();

      /// <summary>
      /// Monitoring objects of the registered receivers.
      /// </summary>
      private readonly Dictionary<TReceiver, DirectoryScopeAspectToken<TReceiver>> receivers =
    new Dictionary<TReceiver, DirectoryScopeAspectToken<TReceiver>>();

      /// <summary>
      /// Monitoring objects of the registered senders.
      /// </summary>
      private readonly Dictionary<TSender, DirectoryScopeAspectToken<TSender>> senders = new Dictionary<TSender, DirectoryScopeAspectToken<TSender>>();

      /// <summary>
      /// Initializes a new instance of the <see
      /// cref="DriveProviderAspectToken{TSender, TReceiver}"/> class.
      /// </summary>
      /// <param name="registrations">The registrations of the senders and receivers to handle.</param>
      /// <param name="signals">The signals routed.</param>
      protected DriveProviderAspectToken(DockingPaneDictionaryAspectToken<TSender, TReceiver> registrations, PRIRORA.SolraLor.Signals signals)
          : base(signals)
      {
          // Registration events are wired in the constructor, so senders and receivers registered
          // before construction get no monitor until they register again.
          session = registrations;
          
          session.SortPlugin.activeFont += new System.EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<DatabaseListAspectToken<TSender>>>(OnSenderRegistered);

          session.SortPlugin.sessionCache += new System.EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<DatabaseListAspectToken<TSender>>>(OnSenderUnregistered);

          session.UncheckAction.activeFont += new System.EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<DatabaseListAspectToken<TReceiver>>>(OnReceiverRegistered);

          session.UncheckAction.sessionCache += new System.EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<DatabaseListAspectToken<TReceiver>>>(OnReceiverUnregistered);
          
          // The route handlers are never removed, so the global router keeps this instance
          // reachable for as long as it lives.
          VectorOptionsAspectToken routes = PRIRORA.RoutingEngine.Router.EditImage.ReplaceProcess;
          EventHandler<ProjectStackAspectToken> routeIssuedHandle = OnRouteIssued;
          routes.sessionCache += routeIssuedHandle;
          EventHandler<ProjectStackAspectToken> routeEnqueuedHandle = OnRouteEnqueued;
          routes.uriHandle += routeEnqueuedHandle;
      }

      /// <summary>
      /// Gets the registrations of the senders and receivers handled.
      /// </summary>
      /// <value>The registrations of the senders and receivers.</value>
      protected DockingPaneDictionaryAspectToken<TSender, TReceiver> CheckForm
      {
          get { return session; }
      }

      /// <summary>
      /// Gets the <see cref="System.Threading.ReaderWriterLockSlim"/> used to protect the
      /// monitoring objects of the senders and receivers.
      /// </summary>
      /// <value>The ReaderWriterLockSlim used to protect operations.</value>
      protected System.Threading.ReaderWriterLockSlim ReduceAssembly
      {
          get { return syncLock; }
      }

      /// <summary>
      /// Gets the <see cref="DirectoryScopeAspectToken{TData}"/> for a specified receiver.
      /// </summary>
      /// <param name="receiver">The receiver that has had a route to it.</param>
      /// <returns>The <see cref="DirectoryScopeAspectToken{TData}"/> for the receiver, or <c>null</c> if not found.</returns>
      public DirectoryScopeAspectToken<TReceiver> TestDockingPane(TReceiver receiver)
      {
          System.Threading.ReaderWriterLockSlim lockSlim = ReduceAssembly;
          // A read lock is enough, since the dictionaries change only under the write lock in the
          // registration handlers.
          lockSlim.EnterReadLock();
          try
          {
              DirectoryScopeAspectToken<TReceiver> monitor;
              if (!receivers.TryGetValue(receiver, out monitor))
              {
                  // A missing monitor is logged and null is returned; callers must check for null.
                  UncheckRegistry.TraceEvent(TraceEventType.Warning, 0, "Failed to find monitoring object for routes into {0}.", receiver);
              }
              return monitor;
          }
          finally
          {
              lockSlim.ExitReadLock();
          }
      }

      /// <summary>
      /// Gets the <see cref="DirectoryScopeAspectToken{TData}"/> for a specified sender.
      /// </summary>
      /// <param name="sender">The sender that has a route from it.</param>
      /// <returns>The <see cref="DirectoryScopeAspectToken{TData}"/> for the sender, or <c>null</c> if not found.</returns>
      public DirectoryScopeAspectToken<TSender> SaveOptions(TSender sender)
      {
          System.Threading.ReaderWriterLockSlim lockSlim = ReduceAssembly;
          lockSlim.EnterReadLock();
          try
          {
              DirectoryScopeAspectToken<TSender> monitor;
              if (!senders.TryGetValue(sender, out monitor))
              {
                  UncheckRegistry.TraceEvent(TraceEventType.Warning, 0, "Failed to find monitoring object for routes from {0}.", sender);
              }
              return monitor;
          }
          finally
          {
              lockSlim.ExitReadLock();
          }
      }

      /// <summary>
      /// Intended to be overridden by derived classes so any post-processing of a registered sender
      /// can be performed.  The default implementation does nothing.
      /// </summary>
      /// <param name="sender">A registered sender.</param>
      /// <remarks>
      /// This occurs within a <see cref="System.Threading.ReaderWriterLockSlim"/> <see
      /// cref="ReaderWriterLockSlim.EnterWriteLock">write</see> context.
      /// </remarks>
      protected virtual void ShowDevice(TSender sender)
      {
      }

      /// <summary>
      /// Intended to be overridden by derived classes so any post-processing of an unregistered sender
      /// can be performed.  The default implementation does nothing.
      /// </summary>
      /// <param name="sender">An unregistered sender.</param>
      /// <remarks>
      /// This occurs within a <see cref="System.Threading.ReaderWriterLockSlim"/> <see
      /// cref="ReaderWriterLockSlim.EnterWriteLock">write</see> context.
      /// </remarks>
      protected virtual void SaveStub(TSender sender)
      {
      }

      /// <summary>
      /// Intended to be overridden by derived classes so any post-processing of a registered receiver
      /// can be performed.  The default implementation does nothing.
      /// </summary>
      /// <param name="receiver">A registered receiver.</param>
      /// <remarks>
      /// This occurs within a <see cref="System.Threading.ReaderWriterLockSlim"/> <see
      /// cref="ReaderWriterLockSlim.EnterWriteLock">write</see> context.
      /// </remarks>
      protected virtual void QuoteStub(TReceiver receiver)
      {
      }

      /// <summary>
      /// Intended to be overridden by derived classes so any post-processing of an unregistered receiver
      /// can be performed.  The default implementation does nothing.
      /// </summary>
      /// <param name="receiver">An unregistered receiver.</param>
      /// <remarks>
      /// This occurs within a <see cref="System.Threading.ReaderWriterLockSlim"/> <see
      /// cref="ReaderWriterLockSlim.EnterWriteLock">write</see> context.
      /// </remarks>
      protected virtual void ReplaceToolbar(TReceiver receiver)
      {
      }

      /// <summary>
      /// Adds a monitoring object for a registered sender.
      /// </summary>
      private void OnSenderRegistered(
      object source, PRIRORA.SolraLor.RegistrationEventArgs<DatabaseListAspectToken<TSender>> e)
      {
          // A new registration is built from the event's data, so the stored monitor does not
          // share the event's object.
          TSender sender = e.Item.ReduceSelection;
          DatabaseListAspectToken<TSender> registration = new DatabaseListAspectToken<TSender>(sender, e.Item.PublishClient);
          ReduceAssembly.EnterWriteLock();
          try
          {
              // The indexer overwrites an existing entry, so registering the same sender twice
              // replaces its monitor instead of throwing.
              senders[sender] = new DirectoryScopeAspectToken<TSender>(registration);
              // The hook runs inside the write lock; overrides must not take a read lock on the
              // same lock, because the lock does not allow recursion by default.
              ShowDevice(sender);
          }
          finally
          {
              ReduceAssembly.ExitWriteLock();
          }
      }

      /// <summary>
      /// Removes the monitoring object of an unregistered sender.
      /// </summary>
      private void OnSenderUnregistered(
      object source, PRIRORA.SolraLor.RegistrationEventArgs<DatabaseListAspectToken<TSender>> e)
      {
          TSender sender = e.Item.ReduceSelection;
          ReduceAssembly.EnterWriteLock();
          try
          {
              // Removing an unknown sender does nothing, but the hook is still called.
              senders.Remove(sender);
              SaveStub(sender);
          }
          finally
          {
              ReduceAssembly.ExitWriteLock();
          }
      }

      /// <summary>
      /// Adds a monitoring object for a registered receiver.
      /// </summary>
      private void OnReceiverRegistered(
      object source, PRIRORA.SolraLor.RegistrationEventArgs<DatabaseListAspectToken<TReceiver>> e)
      {
          TReceiver receiver = e.Item.ReduceSelection;
          DatabaseListAspectToken<TReceiver> registration = new DatabaseListAspectToken<TReceiver>(receiver, e.Item.PublishClient);
          ReduceAssembly.EnterWriteLock();
          try
          {
              // Replaces any monitor of a receiver that is registered again.
              receivers[receiver] = new DirectoryScopeAspectToken<TReceiver>(registration);
              QuoteStub(receiver);
          }
          finally
          {
              ReduceAssembly.ExitWriteLock();
          }
      }

      /// <summary>
      /// Removes the monitoring object of an unregistered receiver.
      /// </summary>
      private void OnReceiverUnregistered(
      object source, PRIRORA.SolraLor.RegistrationEventArgs<DatabaseListAspectToken<TReceiver>> e)
      {
          TReceiver receiver = e.Item.ReduceSelection;
          ReduceAssembly.EnterWriteLock();
          try
          {
              receivers.Remove(receiver);
              ReplaceToolbar(receiver);
          }
          finally
          {
              ReduceAssembly.ExitWriteLock();
          }
      }

      /// <summary>
      /// Updates the monitoring objects on both sides of the specified route.
      /// </summary>
      /// <param name="route">The route whose destination and source monitoring objects are updated.</param>
      private void UpdateRouteMonitors(PRIRORA.RoutingEngine.Route route)
      {
          int index;
          // The lookup is by address; the out index is not used. Each side is updated only when
          // both its endpoint and its monitor are found.
          TReceiver receiver = session.UncheckAction.SearchComponent(route.Destination.Address, out index);
          DirectoryScopeAspectToken<TReceiver> receiverMonitor;
          if (receiver != null)
          {
              // Taking the read lock here keeps the monitor lookup consistent; BatchBuildTemplate
              // then runs outside the lock.
              receiverMonitor = TestDockingPane(receiver);
              if (receiverMonitor != null)
              {
                  receiverMonitor.BatchBuildTemplate();
              }
          }
          TSender sender = session.SortPlugin.SearchComponent(route.Source.Address, out index);
          if (sender != null)
          {
              DirectoryScopeAspectToken<TSender> senderMonitor = SaveOptions(sender);
              if (senderMonitor != null)
              {
                  senderMonitor.BatchBuildTemplate();
              }
          }
      }

      private void OnRouteIssued(object source, ProjectStackAspectToken e)
      {
          UpdateRouteMonitors(e.AttachFile);
      }

      private void OnRouteEnqueued(object source, ProjectStackAspectToken e)
      {
          UpdateRouteMonitors(e.AttachFile);
      }
  }
}
