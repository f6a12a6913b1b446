/*
 * Runs one routing session against a configuration supplied at construction. ReduceAssembly resets
 * any earlier state, stores the subjects and has the subclass build a validated cache
 * (DeployBuilder, then UpdateServer) into pathCache; it must succeed before the route operations
 * will do anything. Each route operation checks the cache and domains under sessionCache,
 * snapshots what it needs, runs an EditorInvokerAspectToken outside the lock, then traces every
 * selected failure and sends it to the configuration as an ErrorMsgEventArgs. ViewCondition
 * rebuilds the cache from the stored subjects and raises the removed and refreshed domain events,
 * which are dropped when their cache ID is stale.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Base of all routing sessions.
	/// </summary>
	public abstract class FormProviderAspectToken:IDisposable
	{
		/// <summary>
		/// Session configuration: supplies the trace source, the layers AttachRegistry filters
		/// routes by, and the message sink (SearchComponent) that receives every reported error.
		/// </summary>
		public interface MenuItemEventArgsAspectToken
		{
			SeverityTraceSource SortPlugin { get; }

			Layers UncheckAction { get; }

			IManagesDomains ExitXmlFile { get; }

			void SearchComponent(MsgEventArgs queryID);

			Domain UncheckRegistry(RoutingSubject queryID);
		}



		/// <summary>
		/// Operation name that prefixes errors from TestDockingPane; methods refer to it as
		/// FormProviderAspectToken.queryID because their parameters share the name.
		/// </summary>
		protected const string queryID = "Failed to make route(s)";

		/// <summary>
		/// Operation name that prefixes errors from the three unmake operations.
		/// </summary>
		protected const string activeFont = "Failed to unmake route(s)";

		/// <summary>
		/// Immutable session configuration object.
		/// </summary>
		private readonly MenuItemEventArgsAspectToken uriHandle;

		/// <summary>
		/// Exposes a cached valid server object.
		/// </summary>
		private WindowConverterAspectToken pathCache;

		/// <summary>
		/// Handler list behind uriCache, changed only by compare-and-swap in the accessors, never
		/// under sessionCache.
		/// </summary>
		private EventHandler<RegistryStreamAspectToken> refreshedDomainsHandlers;

		private EventHandler<RegistryStreamAspectToken> removedDomainsHandlers;

		/// <summary>
		/// Subjects kept from the last ReduceAssembly, even a failed one, so ViewCondition can
		/// rebuild the cache without the caller passing them again.
		/// </summary>
		private SubjectCollection activePropStore;

		/// <summary>
		/// Created afresh by each ReduceAssembly and disposed by ToggleMethod; it lives no longer
		/// than the current cache.
		/// </summary>
		private AddinOptionsAspectToken session;

		/// <summary>
		/// Guards pathCache and the session maintainer. It is held only for checks, snapshots and
		/// resets, never while routing work runs or events are raised.
		/// </summary>
		private readonly object sessionCache=new object();

		/// <summary>
		/// The configuration is stored without a null check; almost every member dereferences it.
		/// </summary>
		protected FormProviderAspectToken(MenuItemEventArgsAspectToken queryID)
		{
			uriHandle=queryID;
		}

		/// <summary>
		/// The session configuration provided when this instance was constructed.
		/// </summary>
		public MenuItemEventArgsAspectToken UncheckEmulator
		{
			get { return uriHandle; }
		}

		/// <summary>
		/// Exposes the controllers cache of validated server.
		/// </summary>
		public WindowConverterAspectToken ListPane
		{
			// Reading under the lock gives the latest reference, but a later reset on another
			// thread may dispose the object a caller still holds.
			get
			{
				lock(sessionCache)
				{
					return pathCache;
				}
			}
		}

		protected SeverityTraceSource Exit
		{
			get { return uriHandle.SortPlugin; }
		}

		/// <summary>
		/// Receives a copy of the subjects with no null entries; returning null makes
		/// ReduceAssembly and ViewCondition report failure.
		/// </summary>
		internal abstract NodeListAspectToken DeployBuilder(RoutingSubject[] queryID);

		/// <summary>
		/// Turns the built configuration into the cache that pathCache holds until the next reset.
		/// </summary>
		internal abstract WindowConverterAspectToken UpdateServer(NodeListAspectToken queryID);

		/// <summary>
		/// Exposes the controllers cache of packaged subjects.
		/// </summary>
		private SubjectCollection InputRoutingSubjects
		{
			get { return activePropStore; }
			set { activePropStore = value; }
		}

		private AddinOptionsAspectToken SessionMaintainer
		{
			get { return session; }
			set { session = value; }
		}

		/// <summary>
		/// Reduce the provided subjects and begin a routing session.
		/// </summary>
		/// <param name="queryID">A enumerable of subjects.</param>
		/// <returns>True if successful.</returns>
		public virtual bool ReduceAssembly(SubjectCollection queryID)
		{
			// Start and Stop are traced only when the level equals ActivityTracing exactly; a
			// combined level such as All does not match this test.
			if(Exit.Switch.Level==SourceLevels.ActivityTracing)
				Exit.TraceEvent(TraceEventType.Start,0,"{0}({1})","RoutingSession.Begin",queryID.ReduceSelection(false));

			try
			{
				lock(sessionCache)
				{
					// Resetting first disposes any earlier maintainer and cache, so calling Begin
					// twice replaces the old session rather than leaving it alive.
					ToggleMethod();
					SessionMaintainer=new AddinOptionsAspectToken(this);

					InputRoutingSubjects=queryID;
					NodeListAspectToken wrappedSessionConfiguration=SaveContext(InputRoutingSubjects);

					if(wrappedSessionConfiguration==null)
					{
						if((Exit.Switch.Level&SourceLevels.Warning)==SourceLevels.Warning)
							Exit.TraceEvent(TraceEventType.Warning,0,"{0}({1}): failed to build cache of validated subjects","RoutingSession.Begin",queryID.ReduceSelection(false));

						// Disposes the maintainer created just above and leaves pathCache null, so
						// CloneMenu rejects later route operations.
						ToggleMethod();
						return false;
					}

					pathCache=UpdateServer(wrappedSessionConfiguration);
					return true;
				}
			}
			finally
			{
				// Runs on success, failure and exception alike, so every traced Start gets its
				// Stop.
				if(Exit.Switch.Level==SourceLevels.ActivityTracing)
					Exit.TraceEvent(TraceEventType.Stop,0,"{0}({1})","RoutingSession.Begin",queryID.ReduceSelection(false));
			}
		}

		/// <summary>Attempts to apply all routes in the source IDomain.</summary>
		/// <param name="queryID">List of domains to attempt to apply routes in</param>
		public virtual void TestDockingPane(RoutingDomain[] queryID)
		{
			UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Start,0,"RoutingSession.MakeRoutes({0})",queryID.ReduceSelection(false));

			try
			{
				Address[] simpleDestinations;

				lock(sessionCache)
				{
					// The cache is checked before the domains. Each check reports its own error,
					// so returning here adds nothing more.
					if(!CloneMenu(FormProviderAspectToken.queryID)) return;

					if(!PrintWindow(queryID,FormProviderAspectToken.queryID)) return;

					// Destinations are read under the lock so the routing below, which runs
					// unlocked, works from one consistent value even if another thread resets the
					// session.
					simpleDestinations=ListPane.UncheckAction.SearchComponent;
				}

				EditorInvokerAspectToken result=new EditorInvokerAspectToken(queryID,UncheckEmulator.SortPlugin);
				// ToArray forces all routing to finish before any failure is reported.
				PackageSetAspectToken[][] resultsArray=result.ExitXmlFile(simpleDestinations).ToArray();

				// For each result array, ToggleDirectory selects entries through
				// NetworkResolverAspectToken.AttachFile and ConnectPlugin formats each one. For
				// example, arrays yielding one and two selected entries give three messages, each
				// traced and sent with code 15.
				foreach(string message in resultsArray.SelectMany(ToggleDirectory,ConnectPlugin))
				{
					UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Error,0,message);
					UncheckEmulator.SearchComponent(new ErrorMsgEventArgs(message,15));
				}
			}
			finally
			{
				UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Stop,0,"RoutingSession.RequestMakeRoutes({0})",queryID.ReduceSelection(false));
			}
		}

		/// <summary>Attempt to turn off all routes in the list of routsing domain objects</summary>
		/// <param name="queryID">Domain object containing the routes that are to be deactivated</param>
		public virtual void SaveOptions(RoutingDomain[] queryID)
		{
			// Unlike the other operations, this one reads no destinations, calls SearchComponent
			// on the invoker without arguments, and traces no Start or Stop.
			lock(sessionCache)
			{
				if(!CloneMenu(activeFont)) return;

				if(!PrintWindow(queryID,activeFont)) return;
			}

			EditorInvokerAspectToken result=new EditorInvokerAspectToken(queryID,UncheckEmulator.SortPlugin);
			PackageSetAspectToken[][] resultsArray=result.SearchComponent().ToArray();

			foreach(string message in resultsArray.SelectMany(SaveSelection,DeleteToolbox))
			{
				UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Error,0,message);
				UncheckEmulator.SearchComponent(new ErrorMsgEventArgs(message,15));
			}
		}

		/// <summary>'Unapplies' the controlt paths in in th provided server.</summary>
		/// <param name="queryID">Routing object containing information as to which route to turn off</param>
		public virtual void UnregisterOutline(RoutingDomain[] queryID)
		{
			// Same checks and snapshot as TestDockingPane, but the invoker's UncheckRegistry runs
			// with the caller's domains.
			Address[] simpleDestinations;

			lock(sessionCache)
			{
				if(!CloneMenu(activeFont)) return;

				if(!PrintWindow(queryID,activeFont)) return;

				simpleDestinations=ListPane.UncheckAction.SearchComponent;
			}

			EditorInvokerAspectToken result=new EditorInvokerAspectToken(queryID, UncheckEmulator.SortPlugin);
			PackageSetAspectToken[][] resultsArray=result.UncheckRegistry(simpleDestinations).ToArray();

			foreach(string message in resultsArray.SelectMany(FreeDevice,CloseEmulator))
			{
				UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Error,0,message);
				UncheckEmulator.SearchComponent(new ErrorMsgEventArgs(message,15));
			}
		}

		/// <summary>'Unapplies' the Route paths in the cached server.</summary>
		public virtual void NavigateSolution()
		{
			// Works on the cached domains filtered by DeployAspect rather than on caller-supplied
			// ones, so PrintWindow's address check is not applied here.
			Address[] simpleDestinations;
			RoutingDomain[] cachedDomains;

			lock(sessionCache)
			{
				if(!CloneMenu(activeFont)) return;

				simpleDestinations=ListPane.UncheckAction.SearchComponent;
				cachedDomains=ListPane.DomainsCache.PublishClient().Where(DeployAspect).ToArray();

				// With no routed domain in the cache, nothing is run and nothing is reported.
				if(cachedDomains.Length==0) return;
			}

			EditorInvokerAspectToken result=new EditorInvokerAspectToken(cachedDomains,UncheckEmulator.SortPlugin);
			PackageSetAspectToken[][] resultsArray=result.UncheckRegistry(simpleDestinations).ToArray();

			foreach(string message in resultsArray.SelectMany(GenerateReference,ExtractPackage))
			{
				UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Error,0,message);
				UncheckEmulator.SearchComponent(new ErrorMsgEventArgs(message,15));
			}
		}

		/// <summary>
		/// End the routing session.
		/// </summary>
		public virtual void ClearStore()
		{
			// Clears the cache and maintainer but keeps the stored subjects and event handlers, so
			// ViewCondition can still rebuild afterwards.
			uriHandle.SortPlugin.TraceEvent(TraceEventType.Start,0,"RoutingSession.End");

			try
			{
				lock(sessionCache)
				{
					ToggleMethod();
				}
			}
			finally
			{
				uriHandle.SortPlugin.TraceEvent(TraceEventType.Stop,0,"RoutingSession.End");
			}
		}

		/// <summary>
		/// Null and empty arrays are reported with the operation prefix, e.g. "Failed to unmake
		/// route(s): no domains provided for routing". A domain with a null or empty AddressString
		/// makes All return false at the first such entry, with no message.
		/// </summary>
		protected bool PrintWindow(RoutingDomain[] queryID,string activeFont)
		{
			if(queryID==null)
			{
				string message=string.Format("{0}: provided domains are invalid",activeFont);
				UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Error,0,message);
				UncheckEmulator.SearchComponent(new ErrorMsgEventArgs(message,15));
				return false;
			}

			if(queryID.Length==0)
			{
				string message=string.Format("{0}: no domains provided for routing",activeFont);
				UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Error,0,message);
				UncheckEmulator.SearchComponent(new ErrorMsgEventArgs(message,15));
				return false;
			}

			return queryID.All(CleanDockingPane);
		}

		/// <summary>
		/// Reads pathCache directly, so callers must already hold sessionCache, as every current
		/// caller does.
		/// </summary>
		private bool CloneMenu(string queryID)
		{
			if(pathCache==null)
			{
				string message=string.Format("{0}: session is not currently configured for routing",queryID);
				UncheckEmulator.SortPlugin.TraceEvent(TraceEventType.Error,0,message);
				UncheckEmulator.SearchComponent(new ErrorMsgEventArgs(message,15));
				return false;
			}

			return true;
		}

		/// <summary>
		/// A null collection or any null subject gives null, which callers treat as a failed build.
		/// Otherwise the subjects are copied to an array for DeployBuilder.
		/// </summary>
		private NodeListAspectToken SaveContext(SubjectCollection queryID)
		{
			uriHandle.SortPlugin.TraceEvent(TraceEventType.Information,0,"RoutingSession.BuildCacheOfValidatedRoutingSubjects");

			if(queryID==null||queryID.Any(SplitFunction))
			{
				Exit.TraceEvent(TraceEventType.Warning,0,"{0}: subjects are invalid","RoutingSession.BuildCacheOfValidatedRoutingSubjects");
				return null;
			}

			return DeployBuilder(queryID.ToArray());
		}

		/// <summary>
		/// Callers hold sessionCache. Each field is set to null after disposal, so a repeated reset
		/// only writes the trace line.
		/// </summary>
		private void ToggleMethod()
		{
			uriHandle.SortPlugin.TraceEvent(TraceEventType.Information,0,"RoutingSession.Reset");

			if(SessionMaintainer!=null)
			{
				SessionMaintainer.Dispose();
				SessionMaintainer=null;
			}

			ClearPath();
		}

		/// <summary>
		/// The old domain list is captured before ClearPath so it can be compared with the rebuilt
		/// one. If the rebuild fails, the cache stays cleared, false is returned and no event is
		/// raised.
		/// </summary>
		internal bool ViewCondition()
		{
			ActivityDesignerAspectToken oldDomains = null;
			ActivityDesignerAspectToken newDomains;

			lock(sessionCache)
			{
				if(pathCache!=null)
					oldDomains=pathCache.DomainsCache;

				ClearPath();

				NodeListAspectToken wrappedSessionConfiguration=SaveContext(InputRoutingSubjects);
				if(wrappedSessionConfiguration==null)
					return false;

				pathCache=UpdateServer(wrappedSessionConfiguration);
				newDomains = pathCache.DomainsCache;
			}

			// Events are raised after the lock is released, so handlers run without sessionCache
			// held.
			if(newDomains!=null)
			{
				if(oldDomains!=null)
				{
					// Domains in the old list but not the new are announced as removed, tagged
					// with the new cache ID so the stale check passes. For example, old {A,B} and
					// new {B,C} announce A as removed, then B and C as refreshed.
					IEnumerable<RoutingDomain> deletedDomains=oldDomains.Except(newDomains);
					JoinSymbol(deletedDomains,newDomains.SearchComponent);
				}

				ToggleControl(newDomains,newDomains.SearchComponent);
			}
			else if(oldDomains!=null)
				JoinSymbol(oldDomains,oldDomains.SearchComponent);

			return true; // Update request successful
		}

		/// <summary>
		/// Callers hold sessionCache; setting the field to null makes later CloneMenu checks fail
		/// until a cache is built again.
		/// </summary>
		private void ClearPath()
		{
			if(pathCache!=null)
			{
				pathCache.Dispose();
				pathCache=null;
			}
		}

		/// <summary>
		/// Null when no session is configured; otherwise whatever ShowDevice returns from the
		/// current cache.
		/// </summary>
		internal ActivityDesignerAspectToken DeployIcon()
		{
			lock(sessionCache)
			{
				return pathCache!=null?pathCache.ShowDevice():null;
			}
		}

		/// <summary>
		/// Raised when the controllers cache of valid routing domains is updated
		/// </summary>
		public event EventHandler<RegistryStreamAspectToken> uriCache
		{
			// Combine builds a new delegate; CompareExchange installs it only if the field still
			// holds the value read. Otherwise it returns the newer value and the loop retries with
			// that, so concurrent subscribers are not lost.
			add
			{
				EventHandler<RegistryStreamAspectToken> priorHandler=refreshedDomainsHandlers;
				EventHandler<RegistryStreamAspectToken> desiredHandler;

				do
				{
					desiredHandler=priorHandler;
					EventHandler<RegistryStreamAspectToken> newDesiredHandler = (EventHandler<RegistryStreamAspectToken>)Delegate.Combine(desiredHandler, value);
					priorHandler=Interlocked.CompareExchange(ref refreshedDomainsHandlers,newDesiredHandler,desiredHandler);
				} while(priorHandler!=desiredHandler);
			}

			// Same retry loop with Remove; removing a handler that is not subscribed leaves the
			// list unchanged.
			remove
			{
				EventHandler<RegistryStreamAspectToken> priorHandler=refreshedDomainsHandlers;
				EventHandler<RegistryStreamAspectToken> desiredHandler;

				do
				{
					desiredHandler=priorHandler;
					EventHandler<RegistryStreamAspectToken> newDesiredHandler = (EventHandler<RegistryStreamAspectToken>)Delegate.Remove(desiredHandler, value);
					priorHandler=Interlocked.CompareExchange(ref refreshedDomainsHandlers,newDesiredHandler,desiredHandler);
				} while(priorHandler!=desiredHandler);
			}
		}

		/// <summary>
		/// The local copy keeps a concurrent unsubscribe, which may set the field to null, from
		/// turning the check and the call into a null dereference.
		/// </summary>
		private void ResolveServer(RegistryStreamAspectToken queryID)
		{
			EventHandler<RegistryStreamAspectToken> handlerCopy=refreshedDomainsHandlers;

			if(handlerCopy!=null)
				handlerCopy(this,queryID);
		}

		/// <summary>
		/// activeFont is the ID of the cache the domains came from. The event is raised only for a
		/// non-empty list, a configured session and an ID equal to the current cache's. The list is
		/// materialised once so the traced count matches the payload.
		/// </summary>
		internal bool ToggleControl(IEnumerable<RoutingDomain> queryID,ulong activeFont)
		{
			RoutingDomain[] simpleDomains = queryID.ToArray();

			uriHandle.SortPlugin.TraceEvent(TraceEventType.Verbose,0,"RoutingSession.AnnounceRefreshedDomains(count: {0})",simpleDomains.Length);

			if(simpleDomains.Length == 0)
			{
				uriHandle.SortPlugin.TraceEvent(TraceEventType.Verbose,0,"RoutingSession.AnnounceRefreshedDomains(count: {0}): aborting session is not configured",simpleDomains.Length);
				return false;
			}

			lock(sessionCache)
			{
				if(pathCache==null)
					return false;

				// ListPane takes sessionCache again, which the thread holding it may re-enter.
				if(ListPane.DomainsCache.SearchComponent != activeFont)
				{
					uriHandle.SortPlugin.TraceEvent(TraceEventType.Verbose,0,"RoutingSession.AnnounceRefreshedDomains(count: {0}): aborting because provided cache ID is stale",simpleDomains.Length);
					return false;
				}
			}

			ResolveServer(new RegistryStreamAspectToken(simpleDomains));
			return true;
		}

		/// <summary>
		/// Raised when domains are removed from the controllers cache of valid routing domains
		/// </summary>
		public event EventHandler<RegistryStreamAspectToken> previousHandler
		{
			add
			{
				EventHandler<RegistryStreamAspectToken> priorHandler=removedDomainsHandlers;
				EventHandler<RegistryStreamAspectToken> desiredHandler;

				do
				{
					desiredHandler=priorHandler;
					EventHandler<RegistryStreamAspectToken> newDesiredHandler = (EventHandler<RegistryStreamAspectToken>)Delegate.Combine(desiredHandler, value);
					priorHandler=Interlocked.CompareExchange(ref removedDomainsHandlers,newDesiredHandler,desiredHandler);
				} while(priorHandler!=desiredHandler);
			}

			remove
			{
				EventHandler<RegistryStreamAspectToken> priorHandler=removedDomainsHandlers;
				EventHandler<RegistryStreamAspectToken> desiredHandler;

				do
				{
					desiredHandler=priorHandler;
					EventHandler<RegistryStreamAspectToken> newDesiredHandler = (EventHandler<RegistryStreamAspectToken>)Delegate.Remove(desiredHandler, value);
					priorHandler=Interlocked.CompareExchange(ref removedDomainsHandlers,newDesiredHandler,desiredHandler);
				} while(priorHandler!=desiredHandler);
			}
		}

		private void AttachPage(RegistryStreamAspectToken queryID)
		{
			EventHandler<RegistryStreamAspectToken> handlerCopy=removedDomainsHandlers;

			if(handlerCopy!=null)
				handlerCopy(this,queryID);
		}

		/// <summary>
		/// Same rules as ToggleControl for the removal event, except that an empty list returns
		/// false without the abort trace.
		/// </summary>
		internal bool JoinSymbol(IEnumerable<RoutingDomain> queryID,ulong activeFont)
		{
			RoutingDomain[] simpleDomains = queryID.ToArray();

			uriHandle.SortPlugin.TraceEvent(TraceEventType.Verbose,0,"RoutingSession.AnnounceRemovedDomains(count: {0})",simpleDomains.Length);

			if(simpleDomains.Length == 0)
				return false;

			lock(sessionCache)
			{
				if(pathCache==null)
				{
					uriHandle.SortPlugin.TraceEvent(TraceEventType.Verbose,0,"RoutingSession.AnnounceRemovedDomains(count: {0}): aborting because session is not configured",simpleDomains.Length);
					return false;
				}

				// As with refreshed domains, a stale cache ID means the domain list no longer
				// describes the current cache, so the announcement is dropped. A current cache with
				// no domain list has no ID to compare, and every provided domain is absent from it.
				ActivityDesignerAspectToken currentDomains=ListPane.DomainsCache;
				if(currentDomains!=null && currentDomains.SearchComponent != activeFont)
				{
					uriHandle.SortPlugin.TraceEvent(TraceEventType.Verbose,0,"RoutingSession.AnnounceRemovedDomains(count: {0}): aborting because provided cache ID is stale",simpleDomains.Length);
					return false;
				}
			}

			AttachPage(new RegistryStreamAspectToken(simpleDomains));
			return true;
		}

		/// <summary>
		/// Uses Enum.HasFlag, so a route passes when all of its layer bits are among the session's
		/// layers; a zero layer always passes.
		/// </summary>
		protected bool AttachRegistry(Route queryID)
		{
			return UncheckEmulator.UncheckAction.HasFlag(queryID.Layer);
		}

		/// <summary>
		/// Enable controller options.
		/// </summary>
		/// <param name="queryID">Controller options to enable.</param>
		internal virtual void EnableControl(Route queryID)
		{
			// The cache is snapshotted once and the rest runs unlocked. If the session is rebuilt
			// meanwhile, ToggleControl's stale-ID check drops the announcement.
			WindowConverterAspectToken servingCache=ListPane;
			if(servingCache==null)
				return;

			if(!AttachRegistry(queryID))
				return;

			ActivityDesignerAspectToken validatedDomains=servingCache.DomainsCache;
			if(validatedDomains==null)
				return;

			// Duplicates from ReplaceToolbar are removed before the count test, so a route
			// matching nothing raises no event.
			List<RoutingDomain> matchedDomains = validatedDomains.ReplaceToolbar(queryID).Distinct().ToList();

			if(matchedDomains.Count > 0)
				ToggleControl(matchedDomains.Distinct(),validatedDomains.SearchComponent);
		}

		/// <summary>
		/// Disable controller options.
		/// </summary>
		/// <param name="queryID">Controller options to disable.</param>
		internal virtual void CleanStub(Route queryID)
		{
			// Mirrors EnableControl with SortVector, and also announces the matched domains as
			// refreshed, not removed.
			WindowConverterAspectToken serverCache=ListPane;
			if(serverCache==null)
				return;

			if(!AttachRegistry(queryID))
				return;

			ActivityDesignerAspectToken validatedDomains=serverCache.DomainsCache;
			if(validatedDomains==null)
				return;

			List<RoutingDomain> matchedDomains = validatedDomains.SortVector(queryID).Distinct().ToList();

			if(matchedDomains.Count > 0)
				ToggleControl(matchedDomains.Distinct(),validatedDomains.SearchComponent);
		}

		/// <summary>
		/// Passes false, so the finalizer touches no managed state that may already have been
		/// finalised.
		/// </summary>
		~FormProviderAspectToken()
		{
			ReplaceDeployment(false);
		}

		public void Dispose()
		{
			// Suppressing finalisation after the managed cleanup keeps the finalizer from running
			// later.
			ReplaceDeployment(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Handlers are dropped before the reset, so nothing raised afterwards reaches old
		/// subscribers. An override that skips the base call leaves the cache and maintainer
		/// undisposed.
		/// </summary>
		protected virtual void ReplaceDeployment(bool queryID)
		{
			if(queryID)
			{
				refreshedDomainsHandlers=null;
				removedDomainsHandlers=null;

				lock(sessionCache)
				{
					ToggleMethod();
				}
			}
		}

		/// <summary>
		/// ToggleDirectory, SaveSelection, FreeDevice and GenerateReference all select through
		/// NetworkResolverAspectToken.AttachFile; the paired formatters differ only in their "make"
		/// or "unmake" text.
		/// </summary>
		private static IEnumerable<PackageSetAspectToken> ToggleDirectory(PackageSetAspectToken[] queryID)
		{
			return NetworkResolverAspectToken.AttachFile(queryID);
		}

		private static string ConnectPlugin(PackageSetAspectToken[] queryID, PackageSetAspectToken activeFont)
		{
			// The selected entry is formatted with its string form after the fixed prefix.
			return string.Format("Failed to make route: {0}",activeFont);
		}

		private static IEnumerable<PackageSetAspectToken> SaveSelection(PackageSetAspectToken[] queryID)
		{
			return NetworkResolverAspectToken.AttachFile(queryID);
		}

		private static string DeleteToolbox(PackageSetAspectToken[] queryID, PackageSetAspectToken activeFont)
		{
			return string.Format("Failed to unmake route: {0}",activeFont);
		}

		private static IEnumerable<PackageSetAspectToken> FreeDevice(PackageSetAspectToken[] queryID)
		{
			return NetworkResolverAspectToken.AttachFile(queryID);
		}

		private static string CloseEmulator(PackageSetAspectToken[] queryID, PackageSetAspectToken activeFont)
		{
			return string.Format("Failed to unmake route: {0}",activeFont);
		}

		/// <summary>
		/// Keeps only domains whose subject is routed, the only ones NavigateSolution unapplies.
		/// </summary>
		private static bool DeployAspect(RoutingDomain queryID)
		{
			return queryID.SubjectIsRouted;
		}

		private static IEnumerable<PackageSetAspectToken> GenerateReference(PackageSetAspectToken[] queryID)
		{
			return NetworkResolverAspectToken.AttachFile(queryID);
		}

		private static string ExtractPackage(PackageSetAspectToken[] queryID, PackageSetAspectToken activeFont)
		{
			return string.Format("Failed to unmake route: {0}",activeFont);
		}

		/// <summary>
		/// A domain needs a non-empty address string to pass PrintWindow.
		/// </summary>
		private static bool CleanDockingPane(RoutingDomain queryID)
		{
			return !string.IsNullOrEmpty(queryID.AddressString);
		}

		/// <summary>
		/// True for a null subject, so SaveContext's Any rejects the whole collection if it holds
		/// even one null.
		/// </summary>
		private static bool SplitFunction(RoutingSubject queryID)
		{
			return queryID==null;
		}
	}
}
