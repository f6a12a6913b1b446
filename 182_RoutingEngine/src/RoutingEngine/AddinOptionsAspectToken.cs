using System;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Handles the domain and route events, ensuring that the <see cref="Session"/>
  /// is kept in sync with the state of the router.
  /// </summary>
  /// <remarks>Changes are batched and processed together.  Once the number of queued updates
  /// reaches <see cref="RebuildThreshold"/>, the session is rebuilt entirely instead.
  /// </remarks>
  internal class AddinOptionsAspectToken : IDisposable
  {
      /// <summary>
      /// The number of updates at which the session is rebuilt entirely.
      /// </summary>
      private const int RebuildThreshold = 20;

      /// <summary>
      /// Worker responsible for processing batches of session updates.
      /// </summary>
      private Utils.MenuLoaderAspectToken<object> batchProcessor;

      /// <summary>
      /// Set when the session is to be rebuilt entirely, until the next batch starts being processed.
      /// </summary>
      private bool rebuildPending;

      /// <summary>
      /// The objects applying individual updates to the session.
      /// </summary>
      private readonly System.Collections.Generic.List<XmlFileStackAspectToken> updaters;

      /// <summary>
      /// The session to maintain synchronization.
      /// </summary>
      private FormProviderAspectToken currentSession;

      /// <summary>
      /// Initializes a new instance of the <see cref="AddinOptionsAspectToken"/> class.
      /// </summary>
      /// <param name="session">The session to maintain synchronization with the device state.</param>
      public AddinOptionsAspectToken(FormProviderAspectToken session)
      {
        Session = session;

        System.Collections.Generic.List<XmlFileStackAspectToken> updaterList = new System.Collections.Generic.List<XmlFileStackAspectToken>();
        updaterList.Add(new MemoryTokenAspectToken(session));

        updaterList.Add(new QueueSiteAspectToken(session));

        updaterList.Add(new PackageAttributeAspectToken(session));

        updaterList.Add(new BitmapSettingsAspectToken(session));

        updaterList.Add(new AspectInvokerAspectToken(session));

          updaters = updaterList;

          // The batch processor traces through the session's trace source and calls
          // ProcessBatchedUpdates with the queued objects; it is created before subscribing so
          // that an event arriving during subscription finds a processor to queue into.
          batchProcessor = new Utils.MenuLoaderAspectToken<object>("SessionMaintainer", session.UncheckEmulator.SortPlugin, new Action<object[]>(ProcessBatchedUpdates), 1000);
          // Subscribing last means no handler can run against a half-built updater list.
          Subscribe();
      }

      /// <summary>
      /// Gets the session being updated.
      /// </summary>
      /// <value>The session maintained to be kept in synchronization with the device.</value>
      public FormProviderAspectToken Session 
      {
          get { return currentSession; }
        private set { currentSession = value; }
      }

      /// <summary>
      /// Subscribes to the domain and route events.
      /// </summary>
  private void Subscribe()
      {
          PRIRORA.SolraLor.Domains.IManagesDomains domains = PRIRORA.RoutingEngine.Router.EditImage.SortTemplate.Domains;
          domains.DomainRegistered += new System.EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address>>(OnDomainRegistered);
          domains.DomainUnregistered += new System.EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address>>(OnDomainUnregistered);
          domains.DomainNetworkStatusChanged += new System.EventHandler<PRIRORA.SolraLor.NetworkStatusEventArgs<PRIRORA.SolraLor.Address>>(OnDomainNetworkStatusChanged);
          domains.DomainNameChanged += new System.EventHandler<PRIRORA.SolraLor.NameChangedEventArgs<PRIRORA.SolraLor.Address>>(OnDomainNameChanged);
          domains.DomainLayersChanged += new System.EventHandler<PRIRORA.SolraLor.LayersEventArgs<PRIRORA.SolraLor.Address>>(OnDomainLayersChanged);
          VectorOptionsAspectToken routes = PRIRORA.RoutingEngine.Router.EditImage.ReplaceProcess;
          routes.sessionCache += new System.EventHandler<ProjectStackAspectToken>(OnRouteIssued);
          routes.uriHandle += new System.EventHandler<ProjectStackAspectToken>(OnRouteEnqueued);
      }

      /// <summary>
      /// Unsubscribes from the domain and route events.
      /// </summary>
  private void Unsubscribe()
      {
          PRIRORA.SolraLor.Domains.IManagesDomains domains = PRIRORA.RoutingEngine.Router.EditImage.SortTemplate.Domains;
          domains.DomainRegistered -= new System.EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address>>(OnDomainRegistered);
          domains.DomainUnregistered -= new System.EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address>>(OnDomainUnregistered);
          domains.DomainNetworkStatusChanged -= new System.EventHandler<PRIRORA.SolraLor.NetworkStatusEventArgs<PRIRORA.SolraLor.Address>>(OnDomainNetworkStatusChanged);
          domains.DomainNameChanged -= new System.EventHandler<PRIRORA.SolraLor.NameChangedEventArgs<PRIRORA.SolraLor.Address>>(OnDomainNameChanged);
          domains.DomainLayersChanged -= new System.EventHandler<PRIRORA.SolraLor.LayersEventArgs<PRIRORA.SolraLor.Address>>(OnDomainLayersChanged);
          VectorOptionsAspectToken routes = PRIRORA.RoutingEngine.Router.EditImage.ReplaceProcess;
          routes.sessionCache -= new System.EventHandler<ProjectStackAspectToken>(OnRouteIssued);
          routes.uriHandle -= new System.EventHandler<ProjectStackAspectToken>(OnRouteEnqueued);
      }

      /// <summary>
      /// Queues an update for batched processing.  Once enough updates are queued, the session
      /// is marked for an entire rebuild and further updates only trigger the batch processing.
      /// </summary>
      private void EnqueueUpdate(Func<object> createUpdate)
      {
          // Copied to a local so that a concurrent Dispose, which nulls the field, cannot cause a
          // null dereference between the check and the call.
          Utils.MenuLoaderAspectToken<object> processor = batchProcessor;
          if (processor != null)
          {
              // While a rebuild is pending, individual updates are not queued, because the rebuild
              // will cover them; the processor is only prodded so a batch still runs.
              if (rebuildPending)
              {
                  processor.ReplaceToolbar();
                  return;
              }
              // The factory is invoked only when the update is actually queued, so no update
              // object is built while a rebuild is pending.
              int queued = processor.SaveStub(createUpdate.Invoke());
              // For example, the twentieth queued update sets the flag, and the batch holding
              // those twenty is then handled by a full rebuild.
              if (queued >= RebuildThreshold)
              {
                  rebuildPending = true;
              }
          }
      }

      private void OnDomainRegistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address> e)
      {
          // A registration and an unregistration are wrapped in distinct types so the updaters can
          // tell them apart; both carry only the address.
          EnqueueUpdate(() => new QueueSiteAspectToken.FileDictionaryAspectToken() { Address = e.Item });
      }

      private void OnDomainUnregistered(object sender, PRIRORA.SolraLor.RegistrationEventArgs<PRIRORA.SolraLor.Address> e)
      {
          EnqueueUpdate(() => new MemoryTokenAspectToken.MenuEventArgsAspectToken() { Address = e.Item });
      }

      private void OnDomainNetworkStatusChanged(object sender, PRIRORA.SolraLor.NetworkStatusEventArgs<PRIRORA.SolraLor.Address> e)
      {
          // Status, name and layer changes are queued as their own event arguments, and the
          // updaters examine the type.
          EnqueueUpdate(() => e);
      }

      private void OnDomainNameChanged(object sender, PRIRORA.SolraLor.NameChangedEventArgs<PRIRORA.SolraLor.Address> e)
      {
          EnqueueUpdate(() => e);
      }

      private void OnDomainLayersChanged(object sender, PRIRORA.SolraLor.LayersEventArgs<PRIRORA.SolraLor.Address> e)
      {
          EnqueueUpdate(() => e);
      }

      private void OnRouteIssued(object sender, ProjectStackAspectToken e)
      {
          // Session becomes null on Dispose, so route events that are still in flight after
          // disposal are ignored.
          FormProviderAspectToken session = Session;
          if (session == null)
          {
              return;
          }
          session.EnableControl(e.AttachFile);
      }

      private void OnRouteEnqueued(object sender, ProjectStackAspectToken e)
      {
          FormProviderAspectToken session = Session;
          if (session == null)
          {
              return;
          }
          session.CleanStub(e.AttachFile);
      }

      /// <summary>
      /// Processes a batch of updates.  If the amount of updates is greater than or equal to <see cref="RebuildThreshold"/>
      /// the entire session is rebuilt.  Otherwise, each update is applied to the session.
      /// </summary>
      /// <param name="updates">The pending updates to process.</param>
      private void ProcessBatchedUpdates(object[] updates)
      {
          // Cleared before the batch is handled, so updates arriving during processing are queued
          // for the next pass instead of being dropped.
          rebuildPending = false;

          FormProviderAspectToken session = Session;
          if (session == null)
          {
              return;
          }
          session.UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Information, 0, "ProcessBatchedUpdates(count: {0})", updates.Length);

          // Uses the same threshold as EnqueueUpdate, so a batch that reached it is rebuilt rather
          // than applied piece by piece.
          if (updates.Length >= RebuildThreshold)
          {
              session.UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Information, 0,
                  "ProcessBatchedUpdates(count: {0}) completely rebuilding session data upon processing {1} updates",
                  updates.Length, RebuildThreshold);

              session.ViewCondition();
          }
          else
          {
              session.UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Information, 0,
                  "ProcessBatchedUpdates(count: {0}) individually processing a small batch of updates",
                  updates.Length);

              // Every updater sees the whole batch and picks out the update types it handles.
              foreach(XmlFileStackAspectToken updater in updaters)
              {
                  updater.SortPlugin(updates);
              }
          }
      }

      /// <summary>
      /// Releases resources before the <see cref="AddinOptionsAspectToken"/> is reclaimed by garbage collection.
      /// </summary>
      ~AddinOptionsAspectToken()
      {
          Dispose(false);
      }

      #region IDisposable Members

      /// <summary>
      /// Performs application-defined tasks associated with freeing,
      /// releasing, or resetting unmanaged resources.
      /// </summary>
      public void Dispose()
      {
          Dispose(true);
          GC.SuppressFinalize(this);
      }

      #endregion

      /// <summary>
      /// Unsubscribes from all events and releases the batch processor and updaters.
      /// </summary>
      private void Dispose(bool disposing)
      {
          if (disposing)
          {
              // Nulled first so that handlers which are still running see no session and return
              // early.
              Session = null;
              // The handlers are removed with fresh delegates over the same methods, which
              // delegate equality matches to the ones added in Subscribe.
              Unsubscribe();
              Utils.MenuLoaderAspectToken<object> processor = batchProcessor;
              if (processor != null)
              {
                  processor.Dispose();
                  batchProcessor = null;
              }
              foreach (XmlFileStackAspectToken updater in updaters)
              {
                  updater.Dispose();
              }
              // The updaters are disposed and cleared, so the instance cannot be reused after
              // Dispose.
              updaters.Clear();
          }
      }
  }
}
