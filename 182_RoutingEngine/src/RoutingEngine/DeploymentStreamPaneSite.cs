/*
 * Runs one routing session at a time. FreeNode validates a subject collection, builds a cache
 * through the abstract HideMemory and wraps it through ExtractPartition into activeCache. The
 * route operations check that cache under syncRoot and copy the addresses or domains they need.
 * They then run ContextDictionaryPaneSite outside the lock and report every resulting error to
 * both the trace source and the host. RebuildMethod rebuilds the cache from the stored subjects
 * and raises removed and refreshed events, which are accepted only when their cache ID matches the
 * current one. NavigateActivator and Dispose tear the session down through Reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Address = PRIRORA.SolraLor.Address;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Subclasses supply the two abstract factories; everything else works only through the host
	/// passed to the constructor.
	/// </summary>
	public abstract class DeploymentStreamPaneSite : IDisposable
	{
		/// <summary>
		/// Of these members, this class uses RebuildStore for tracing, AttachAssistant for layer
		/// tests and AttachContext to deliver error messages.
		/// </summary>
		public interface PackageSetPaneSite
		{
			SeverityTraceSource RebuildStore { get; }
			Layers AttachAssistant { get; }
			IManagesDomains DisconnectServer { get; }
			void AttachContext(MsgEventArgs args);
			Domain CloseConfig(RoutingSubject subject);
		}

		/// <summary>
		/// These are passed as the operation prefix to the checks, giving messages such as "Failed
		/// to make route(s): no domains provided for routing".
		/// </summary>
		protected const string childHandler = "Failed to make route(s)";
		protected const string sessionPosition = "Failed to unmake route(s)";
		private readonly PackageSetPaneSite host;
		private ActionEventArgsPaneSite activeCache;
		/// <summary>
		/// Guards activeCache, SessionMaintainer and InputRoutingSubjects; the events are raised
		/// after it is released.
		/// </summary>
		private readonly object syncRoot = new object();
		protected DeploymentStreamPaneSite(PackageSetPaneSite coordinator) { host = coordinator; }

		public PackageSetPaneSite ResolveConfig { get { return host; } }

		/// <summary>
		/// Null whenever no session is configured, including after a failed FreeNode or
		/// RebuildMethod.
		/// </summary>
		public ActionEventArgsPaneSite ShowStub 
		{
		    get 
		    {
		        lock (syncRoot)
		            return activeCache;
		    }
		}

		protected SeverityTraceSource DeployMenuItem { get { return host.RebuildStore; } }
		private SubjectCollection InputRoutingSubjects { get; set; }
		private CommandTypePaneSite SessionMaintainer { get; set; }

		public virtual bool FreeNode(SubjectCollection subjects)
		{
			// The equality test means start and stop are traced only when the level is exactly
			// ActivityTracing; SourceLevels.All does not match it.
			if (DeployMenuItem.Switch.Level == SourceLevels.ActivityTracing)
				DeployMenuItem.TraceEvent(TraceEventType.Start, 0, "{0}({1})", "RoutingSession.Begin", subjects.DetachMenu(false));

			try
			{
				// Reset disposes any earlier session first, and the subjects are stored before
				// validation so RebuildMethod can rebuild from them later.
				lock (syncRoot)
				{
					Reset();
					SessionMaintainer = new CommandTypePaneSite(this);
					InputRoutingSubjects = subjects;

					var dest = BuildValidatedSubjectCache(InputRoutingSubjects);

					if (dest == null)
					{
						if ((DeployMenuItem.Switch.Level & SourceLevels.Warning) == SourceLevels.Warning)
							DeployMenuItem.TraceEvent(TraceEventType.Warning, 0, "{0}({1}): failed to build cache of validated subjects",
								"RoutingSession.Begin", subjects.DetachMenu(false));

						// This second Reset also disposes the maintainer just created, leaving
						// activeCache null so later operations fail IsConfigured.
						Reset();
						return false;
					}

					activeCache = ExtractPartition(dest);
					return true;
				}
			}
			finally
			{
				if (DeployMenuItem.Switch.Level == SourceLevels.ActivityTracing)
				{
					DeployMenuItem.TraceEvent(TraceEventType.Stop, 0, "{0}({1})", "RoutingSession.Begin",
						subjects.DetachMenu(false));
				}
			}
		}

		public virtual void FormatIcon(RoutingDomain[] domains)
		{
			ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Start, 0, "RoutingSession.MakeRoutes({0})", domains.DetachMenu(false));
			Address[] addresses;

			try
			{
				// Only the address array is copied under the lock, so the route work below runs
				// without holding syncRoot; the early returns still pass through the finally and
				// trace Stop.
				lock (syncRoot)
				{
					if (!IsConfigured(childHandler)) return;
					if (!ExtractFunction(domains, childHandler)) return;

					addresses = ShowStub.AttachAssistant.AttachContext;
				}

				var helper  = new ContextDictionaryPaneSite(domains, ResolveConfig.RebuildStore);
				var results = helper.DisconnectServer(addresses).ToArray();

				// Each result is expanded by EmulatorLayoutPaneSite.RebuildNode into zero or more
				// error strings, and each string is both traced and sent to the host.
				foreach (var error in results.SelectMany(results1 => EmulatorLayoutPaneSite.RebuildNode(results1), (_, err) => string.Format("Failed to make route: {0}", err)))
				{
					ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Error, 0, error);
					ResolveConfig.AttachContext(new ErrorMsgEventArgs(error));
				}
			}
			finally
			{
				ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Stop, 0, "RoutingSession.RequestMakeRoutes({0})", domains.DetachMenu(false));
			}
		}

		/// <summary>
		/// Unlike FormatIcon, this emits no start or stop trace and passes no addresses to the
		/// helper.
		/// </summary>
		public virtual void ChangeNetwork(RoutingDomain[] domains)
		{
			lock (syncRoot)
			{
				if (!IsConfigured(sessionPosition)) return;
				if (!ExtractFunction(domains, sessionPosition)) return;
			}

			var helper  = new ContextDictionaryPaneSite(domains, ResolveConfig.RebuildStore);
			var results = helper.AttachContext().ToArray();

			foreach (var error in results.SelectMany(results1 => EmulatorLayoutPaneSite.RebuildNode(results1), (_, err) => string.Format("Failed to unmake route: {0}", err)))
			{
				ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Error, 0, error);
				ResolveConfig.AttachContext(new ErrorMsgEventArgs(error));
			}
		}

		public virtual void CleanTeltanex(RoutingDomain[] domains)
		{
			Address[] addresses;

			lock (syncRoot)
			{
				if (!IsConfigured(sessionPosition)) return;
				if (!ExtractFunction(domains, sessionPosition)) return;

				addresses = ShowStub.AttachAssistant.AttachContext;
			}

			var helper  = new ContextDictionaryPaneSite(domains, ResolveConfig.RebuildStore);
			var results = helper.CloseConfig(addresses).ToArray();

			foreach (var error in results.SelectMany(results1 => EmulatorLayoutPaneSite.RebuildNode(results1), (_, err) => string.Format("Failed to unmake route: {0}", err)))
			{
				ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Error, 0, error);
				ResolveConfig.AttachContext(new ErrorMsgEventArgs(error));
			}
		}

		/// <summary>
		/// The domains come from the active cache rather than the caller, restricted to those whose
		/// subject is routed.
		/// </summary>
		public virtual void CleanReference()
		{
			Address[] addresses;
			RoutingDomain[] domains;

			lock (syncRoot)
			{
				if (!IsConfigured(sessionPosition)) return;

				addresses = ShowStub.AttachAssistant.AttachContext;
				var ds = ShowStub.DomainsCache.SearchServer().Where(dom => dom.SubjectIsRouted);

				domains = ds.ToArray();

				// When nothing is routed, this returns without an error message, unlike the checks
				// in ExtractFunction.
				if (domains.Length == 0) return;
			}

			var helper  = new ContextDictionaryPaneSite(domains, ResolveConfig.RebuildStore);
			var results = helper.CloseConfig(addresses).ToArray();

			foreach (var error in results.SelectMany(results1 => EmulatorLayoutPaneSite.RebuildNode(results1), (_, err) => string.Format("Failed to unmake route: {0}", err)))
			{
				ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Error, 0, error);
				ResolveConfig.AttachContext(new ErrorMsgEventArgs(error));
			}
		}

		public virtual void NavigateActivator()
		{
			ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Start, 0, "RoutingSession.End");
			try
			{
				// Reset is called under the lock here, as at every call site, because Reset does
				// not lock by itself.
				lock (syncRoot)
					Reset();
			}
			finally
			{
				ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Stop, 0,  "RoutingSession.End");
			}
		}

		/// <summary>
		/// A null or empty array is reported to the host. If any domain has a null or empty
		/// AddressString, false is returned silently; for example, with two domains where one has
		/// "", the caller simply returns.
		/// </summary>
		protected bool ExtractFunction(RoutingDomain[] domains, string operation)
		{
			if (domains == null)
			{
				var msg = string.Format("{0}: provided domains are invalid", operation);
				ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Error, 0, msg);
				ResolveConfig.AttachContext(new ErrorMsgEventArgs(msg));
				return false;
			}

			if (domains.Length == 0)
			{
				var msg = string.Format("{0}: no domains provided for routing", operation);
				ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Error, 0, msg);
				ResolveConfig.AttachContext(new ErrorMsgEventArgs(msg));
				return false;
			}

			return domains.All(dom => !string.IsNullOrEmpty(dom.AddressString));
		}

		/// <summary>
		/// Reads activeCache without locking; every caller already holds syncRoot.
		/// </summary>
		private bool IsConfigured(string operation)
		{
			if (activeCache == null)
			{
				var msg = string.Format("{0}: session is not currently configured for routing", operation);
				ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Error, 0, msg);
				ResolveConfig.AttachContext(new ErrorMsgEventArgs(msg));
				return false;
			}

			return true;
		}

		private ServerProviderPaneSite BuildValidatedSubjectCache(SubjectCollection subjects)
		{
			host.RebuildStore.TraceEvent(TraceEventType.Information, 0, "RoutingSession.BuildCacheOfValidatedRoutingSubjects");

			// A null collection, or any null element in it, rejects the whole set. Otherwise a
			// copied array goes to HideMemory.
			if (ReferenceEquals(subjects, null) || subjects.Any(subject => ReferenceEquals(subject, null)))
			{
				host.RebuildStore.TraceEvent(TraceEventType.Warning, 0, "{0}: subjects are invalid",
					"RoutingSession.BuildCacheOfValidatedRoutingSubjects");
				return null;
			}

			return HideMemory(subjects.ToArray());
		}

		private void Reset()
		{
			host.RebuildStore.TraceEvent(TraceEventType.Information, 0, "RoutingSession.Reset");

			// The maintainer is disposed before the active cache.
			if (SessionMaintainer != null)
			{
				SessionMaintainer.Dispose();
				SessionMaintainer = null;
			}

			DisposeActiveCache();
		}

		/// <summary>
		/// Returns false only when the stored subjects fail validation. In that case the old cache
		/// has already been disposed and activeCache stays null.
		/// </summary>
		internal bool RebuildMethod()
		{
			RegistryCollectionPaneSite oldDomains = null;
			RegistryCollectionPaneSite newDomains;

			lock (syncRoot)
			{
				// The old domain list is captured before disposal so the domains that disappeared
				// can still be announced afterwards.
				if (activeCache != null)
					oldDomains = activeCache.DomainsCache;

				DisposeActiveCache();

				var m = BuildValidatedSubjectCache(InputRoutingSubjects);
				if (m == null) return false;

				activeCache = ExtractPartition(m);

				newDomains = activeCache.DomainsCache;
			}

			if (newDomains != null)
			{
				if (oldDomains != null)
				{
					// For example, with old {A,B} and new {B,C}, Except yields {A} as removed and
					// then {B,C} are announced as refreshed. The new cache ID is passed so the
					// stale check in BatchBuildRegistry accepts it.
					var domains = oldDomains.Except(newDomains);
					BatchBuildRegistry(domains, newDomains.AttachContext);
				}
				ConnectView(newDomains, newDomains.AttachContext);
			}
			else if (oldDomains != null)
				BatchBuildRegistry(oldDomains, oldDomains.AttachContext);

			return true;
		}

		private void DisposeActiveCache()
		{
			if (activeCache != null)
			{
				activeCache.Dispose();
				activeCache = null;
			}
		}

		/// <summary>
		/// Returns null when no session is configured, otherwise whatever DisableNode of the active
		/// cache yields.
		/// </summary>
		internal RegistryCollectionPaneSite SplitControl()
		{
			lock (syncRoot)
				return activeCache != null ? activeCache.DisableNode() : null;
		}

		internal abstract ServerProviderPaneSite HideMemory(RoutingSubject[] subjects);
		internal abstract ActionEventArgsPaneSite ExtractPartition(ServerProviderPaneSite cache);

		public event EventHandler<TeltanexEditorPaneSite> nameHandle;

		private void OnDomainsRefreshed(TeltanexEditorPaneSite args)
		{
		    // Copying the delegate to a local first means an unsubscribe between the null check
		    // and the call cannot leave a null delegate to invoke.
		    var handler = nameHandle;
		    if (handler != null)
		        handler(this, args);
		}

		/// <summary>
		/// Returns true only when the event was raised. An empty set, a missing session or a cache
		/// ID other than the current one drops the announcement.
		/// </summary>
		internal bool ConnectView(IEnumerable<RoutingDomain> refreshedDomains, ulong cacheId)
		{
			var domains = refreshedDomains.ToArray();

			host.RebuildStore.TraceEvent(TraceEventType.Verbose, 0, "RoutingSession.AnnounceRefreshedDomains(count: {0})", domains.Length);

			if (domains.Length == 0)
			{
				host.RebuildStore.TraceEvent(TraceEventType.Verbose, 0, "RoutingSession.AnnounceRefreshedDomains(count: {0}): aborting session is not configured", domains.Length);
				return false;
			}

			lock (syncRoot)
			{
				if (activeCache == null)
					return false;

				// Announcements carrying the ID of a cache that has since been rebuilt are
				// discarded here.
				if (ShowStub.DomainsCache.AttachContext != cacheId)
				{
					host.RebuildStore.TraceEvent(TraceEventType.Verbose, 0, "RoutingSession.AnnounceRefreshedDomains(count: {0}): aborting because provided cache ID is stale", domains.Length);
					return false;
				}
			}

			OnDomainsRefreshed(new TeltanexEditorPaneSite(domains));
			return true;
		}

		public event EventHandler<TeltanexEditorPaneSite> firstVersion;

		private void OnDomainsRemoved(TeltanexEditorPaneSite args)
		{
		    var handler = firstVersion;
		    if (handler != null)
		        handler(this, args);
		}

		internal bool BatchBuildRegistry(IEnumerable<RoutingDomain> removedDomains, ulong cacheId)
		{
			// Empty input returns false before the lock is taken, with only the count traced.
			var domains = removedDomains.ToArray();
			host.RebuildStore.TraceEvent(TraceEventType.Verbose, 0, "RoutingSession.AnnounceRemovedDomains(count: {0})", domains.Length);
			if (domains.Length == 0) return false;

			lock (syncRoot)
			{
				if (activeCache == null)
				{
					host.RebuildStore.TraceEvent(TraceEventType.Verbose, 0, "RoutingSession.AnnounceRemovedDomains(count: {0}): aborting because session is not configured", domains.Length);
					return false;
				}

				// A current cache with no domain list has no ID to compare, and every domain is
				// absent from it.
				var currentDomains = ShowStub.DomainsCache;
				if (currentDomains != null && currentDomains.AttachContext != cacheId)
				{
					host.RebuildStore.TraceEvent(TraceEventType.Verbose, 0, "RoutingSession.AnnounceRemovedDomains(count: {0}): aborting because provided cache ID is stale", domains.Length);
					return false;
				}
			}

			OnDomainsRemoved(new TeltanexEditorPaneSite(domains));
			return true;
		}

		/// <summary>
		/// Uses Enum.HasFlag, so this is true when every bit of route.Layer is set in the host
		/// layers, and also when route.Layer is zero.
		/// </summary>
		protected bool DetachPlugin(Route route)
		{ return host.AttachAssistant.HasFlag(route.Layer); }

		internal virtual void SearchPath(Route route)
		{
			// Works on a snapshot of the active cache without holding the lock. If the cache is
			// rebuilt meanwhile, ConnectView's ID check drops the result.
			var pkt = ShowStub;
			if (pkt == null) return;

			if (!DetachPlugin(route)) return;

			var dc = pkt.DomainsCache;
			if (dc == null) return;

			// Only matches found in the current domain cache are announced, and only when at least
			// one exists.
			var searchResults = dc.FindDockingPane(route).Distinct().ToList();
			if (searchResults.Count > 0) ConnectView(searchResults.Distinct(), dc.AttachContext);
		}

		internal virtual void ShowDockingPane(Route route)
		{
			var pkt = ShowStub;
			if (pkt == null) return;

			if (!DetachPlugin(route)) return;

			var dc = pkt.DomainsCache;
			if (dc == null) return;

			// Mirrors SearchPath, but collects matches with CleanTextFile instead of
			// FindDockingPane.
			var searchResults = dc.CleanTextFile(route).Distinct().ToList();
			if (searchResults.Count > 0) ConnectView(searchResults.Distinct(), dc.AttachContext);
		}

		/// <summary>
		/// On the finalizer path disposing is false, so no events or session objects are touched.
		/// </summary>
		~DeploymentStreamPaneSite() { ClearTextFile(false); }
		public void Dispose() { ClearTextFile(true); GC.SuppressFinalize(this); }

		protected virtual void ClearTextFile(bool disposing)
		{
			if (disposing)
			{
				// Subscribers are released before the session is reset, so handlers are not kept
				// alive by this object.
				nameHandle = null;
				firstVersion = null;

				lock (syncRoot)
					Reset();
			}
		}
	}
}
