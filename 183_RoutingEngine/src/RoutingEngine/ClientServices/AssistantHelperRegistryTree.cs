/*
 * Keeps one current routing query built from the session's subjects and their domains, and tells
 * listeners which results were refreshed or removed when it changes. SubjectDomains maps subjects
 * to domain sets, and the abstract RemoveResourceAndTestStream turns each set into a query.
 * ReRunQueryCore then wraps the non-null queries into currentQuery under queryLock.
 * DetachBuilderAndTestStream only clears the query, so the next read of TestImageAndTestStream
 * rebuilds it lazily, while SaveRegistryAndTestStream rebuilds at once and compares old against
 * new. Route changes are answered by asking the current query for affected results and raising
 * them through two lock-free events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;

namespace RoutingEngine.ClientServices
{
	public abstract class AssistantHelperRegistryTree : FunctionScopeRegistryTree
	{
		/// <summary>
		/// Written under queryLock everywhere except Dispose; null means no query has been built or
		/// none could be, which makes the lazy getter try again on its next read.
		/// </summary>
		private QueueSiteRegistryTree currentQuery;
		private EventHandler<MethodContextRegistryTree> resultsRefreshed;
		private EventHandler<MethodContextRegistryTree> resultsRemoved;
		/// <summary>
		/// Held while SubjectDomains takes domainLock during a rebuild, so the two locks nest in
		/// the order queryLock, then domainLock.
		/// </summary>
		private readonly object queryLock = new object();
		private DirectoryEventArgsRegistryTree context;
		/// <summary>
		/// Guards reads of SubjectDomainMap; Monitor locks are reentrant, so GetDomains can take it
		/// again while SubjectDomains already holds it.
		/// </summary>
		private readonly object domainLock = new object();
		private RegistryHelperRegistryTree maintainer;
		private AddressingScope addressingScope;
		private GroupingMode groupingMode;
		private string[] tagFilters;

		internal AssistantHelperRegistryTree (DirectoryEventArgsRegistryTree context, ConnectionSiteRegistryTree domains) : base (context, domains)
		{
			this.Context = context;
		}

		internal DirectoryEventArgsRegistryTree Context
		{
			get
			{
				return context;
			}
			private set
			{
				context = value;
			}
		}

		private RegistryHelperRegistryTree Maintainer
		{
			get
			{
				return maintainer;
			}
			set
			{
				maintainer = value;
			}
		}

		internal AddressingScope AddressingScope
		{
			get
			{
				return addressingScope;
			}
			set
			{
				addressingScope = value;
			}
		}

		internal GroupingMode GroupingMode
		{
			get
			{
				return groupingMode;
			}
			set
			{
				groupingMode = value;
			}
		}

		internal string[] TagFilters
		{
			get
			{
				return tagFilters;
			}
			set
			{
				tagFilters = value;
			}
		}

		/// <summary>
		/// combine the per-subject selected domains
		/// </summary>
		private Dictionary<Subject, DomainInvokerRegistryTree> SubjectDomains
		{
			get
			{
				// With no input subjects there is nothing to query, and the empty map makes
				// ReRunQueryCore leave currentQuery null.
				if (InputSubjects == null)
				{
					return new Dictionary<Subject, DomainInvokerRegistryTree> ();
				}

				lock (domainLock)
				{
					if (SubjectDomainMap != null)
					{
						// The listed subjects become keys, so ToDictionary needs them distinct. In
						// Metadata style each subject gets its own set, e.g. subjects A and B give
						// {A: domains(A), B: domains(B)}; in any other style all of them are
						// merged into one set under Subject.None.
						var subjectsWithoutDomain = SubjectDomainMap.SortForm;
						if (subjectsWithoutDomain.Length > 0)
						{
							var subjectStyle = InputSubjects.Style;
							if (subjectStyle == SubjectStyle.Metadata)
							{
								return subjectsWithoutDomain.ToDictionary (SelectSubject, GetSubjectDomains);
							}
							else
							{
								return new Dictionary<Subject, DomainInvokerRegistryTree>
								{ { Subject.None, GetDomains (subjectsWithoutDomain) } };
							}
						}
					}
				}

				// Reached when the map is missing or lists no subjects: a single subject built
				// from the input's IOStyle stands for the whole input.
				var defaultSubject = new Subject (InputSubjects.IOStyle);
				return new Dictionary<Subject, DomainInvokerRegistryTree>
				{ { defaultSubject, GetDomains (defaultSubject) } };
			}
		}

		internal QueueSiteRegistryTree TestImageAndTestStream
		{
			get
			{
				lock (queryLock)
				{
					if (this.currentQuery == null)
					{
						// ReRunQueryCore can leave the query null, when the session is not open or
						// nothing yields a query; null is then returned and the next read tries
						// again.
						this.ReRunQueryCore ();
					}

					return this.currentQuery;
				}
			}
		}

		internal QueueSiteRegistryTree ExtractAddinAndTestStream ()
		{
			this.OpenConditionAndTestStream.TraceEvent (TraceEventType.Start, 0, "QuerySession.ReRunQuery");
			try
			{
				lock (queryLock)
				{
					// Unlike the lazy getter, this discards and rebuilds even when a query already
					// exists.
					this.ReRunQueryCore ();
					return this.currentQuery;
				}
			}
			finally
			{
				this.OpenConditionAndTestStream.TraceEvent (TraceEventType.Stop, 0, "QuerySession.ReRunQuery");
			}
		}

		/// <summary>
		/// Callers must hold queryLock, and every caller in this class does.
		/// </summary>
		private QueueSiteRegistryTree ReRunQueryCore ()
		{
			this.OpenConditionAndTestStream.TraceEvent (TraceEventType.Start, 0, "QuerySession.ReRunQueryCore");
			try
			{
				// When the session is not open, the existing query is left in place but null is
				// returned instead of it.
				if (!this.OpenMenuAndTestStream)
				{
					return null;
				}

				// Cleared first so that a rebuild that yields no subjects leaves no stale query
				// behind.
				this.currentQuery = null;

				// Each subject's domain set becomes a query; subjects whose query comes back null
				// are dropped, and the rest are keyed by subject with a mapper wrapped around the
				// query.
				var collections = this.SubjectDomains.Select (CreateQuery)
				                                     .Where (HasQuery)
				                                     .ToDictionary (GetSubject, CreateMapper);

				// With no surviving subject, currentQuery stays null.
				if (collections.Count > 0)
				{
					this.currentQuery = new QueueSiteRegistryTree (collections);
				}

				return this.currentQuery;
			}
			finally
			{
				this.OpenConditionAndTestStream.TraceEvent (TraceEventType.Stop, 0, "QuerySession.ReRunQueryCore");
			}
		}

		public override bool DetachBuilderAndTestStream (SubjectCollection subjects)
		{
			this.OpenConditionAndTestStream.TraceEvent (TraceEventType.Start, 0, "{0}({1})", "QuerySession.Begin", subjects);
			try
			{
				// If the base rejects the subjects, nothing here changes.
				if (!base.DetachBuilderAndTestStream(subjects))
				{
					return false;
				}

				lock (queryLock)
				{
					// The query is dropped rather than rebuilt, so the next read of
					// TestImageAndTestStream builds it for the new subjects. The maintainer is
					// created once and kept across later calls.
					this.currentQuery = null;
					if (this.Maintainer == null)
					{
						this.Maintainer = new RegistryHelperRegistryTree (this);
					}
				}

				return true;
			}
			finally
			{
				this.OpenConditionAndTestStream.TraceEvent (TraceEventType.Stop, 0, "{0}({1})", "QuerySession.Begin", subjects);
			}
		}

		public override void SearchConfigAndTestStream()
		{
			base.SearchConfigAndTestStream();

			lock (this.queryLock)
			{
				// Done under queryLock, like every other write of currentQuery outside Dispose.
				this.currentQuery = null;
				this.DisposeMaintainer();
			}
		}

		/// <summary>
		/// Rebuilds the query and announces the differences; returns false without announcing
		/// anything when the context is gone or the session is not open.
		/// </summary>
		internal bool SaveRegistryAndTestStream()
		{
			QueueSiteRegistryTree oldQuery;
			QueueSiteRegistryTree newQuery;

			lock (this.queryLock)
			{
				if (this.Context == null)
				{
					return false;
				}

				if (!this.OpenMenuAndTestStream)
				{
					return false;
				}

				// The old query is kept so AnnounceChanges can compare it with the rebuilt one.
				oldQuery = this.currentQuery;
				newQuery = this.ReRunQueryCore ();
			}

			// Announced after queryLock is released, so handlers run without it; the filtering
			// steps take it again and filter against whichever query is current at that moment.
			this.AnnounceChanges (oldQuery, newQuery);
			return true;
		}

		/// <summary>
		/// Needs at least one subject, because the fallback reads subjects[0]; every caller passes
		/// one or more.
		/// </summary>
		private DomainInvokerRegistryTree GetDomains (params Subject[] subjects)
		{
			lock (this.domainLock)
			{
				var localContext = this.Context;
				if (localContext != null && this.SubjectDomainMap != null)
				{
					// Merges the domains mapped to every given subject with the context's
					// ExtractPlugin; a null result falls through to the fallback below.
					var domains = DomainInvokerRegistryTree.CloneToolbarAndTestStream (subjects.Select (GetDomain), localContext.ExtractPlugin);
					if (domains != null)
					{
						return domains;
					}
				}
			}

			// Used when there is no context or map, or when merging produced nothing; the fallback
			// depends only on the first subject's IOStyle.
			return DomainInvokerRegistryTree.UpdateFileAndTestStream (subjects [0].IOStyle);
		}

		/// <summary>
		/// Returns null rather than an empty array when no query exists; both callers treat null
		/// and empty alike as nothing to announce.
		/// </summary>
		private SubjectAndQueryResults[] FilterResults (IEnumerable<SubjectAndQueryResults> results)
		{
			lock (this.queryLock)
			{
				return this.currentQuery != null
				       ? this.currentQuery.QuoteOptions (results)
				       : null;
			}
		}

		/// <summary>
		/// Applies the selector through the current query, e.g. to pick the results a single route
		/// touches; null when no query exists.
		/// </summary>
		private SubjectAndQueryResults[] SelectResults (Func<DeploymentManagerRegistryTree, IEnumerable<RoutingQueryResult>> selector)
		{
			lock (this.queryLock)
			{
				return this.currentQuery != null
				       ? this.currentQuery.NavigateSolution (selector)
				       : null;
			}
		}

		private void AnnounceChanges (QueueSiteRegistryTree oldQuery, QueueSiteRegistryTree newQuery)
		{
			// If the new query is null, every result of the old one is announced as removed; with
			// no current query to filter against, they are raised directly.
			if (newQuery == null)
			{
				if (oldQuery != null)
				{
					SubjectAndQueryResults[] allOld = ActivitySettingsRegistryTree.UnregisterEditor (oldQuery).ToArray();
					if (allOld.Length > 0)
					{
						this.OnResultsRemoved (new MethodContextRegistryTree (allOld));
					}
				}
			}
			else
			{
				// Results that InsertPane computes from the old and new query are announced as
				// removed first, then every result of the new query is announced as refreshed;
				// both pass through FilterResults.
				if (oldQuery != null)
				{
					this.BatchBuildPaneAndTestStream (ActivitySettingsRegistryTree.InsertPane (oldQuery, newQuery));
				}

				this.UnregisterMenuAndTestStream (ActivitySettingsRegistryTree.UnregisterEditor (newQuery));
			}
		}

		internal bool UnregisterMenuAndTestStream (IEnumerable<SubjectAndQueryResults> results)
		{
			// Materialized once so the count and the filter see the same items. Returns true only
			// when at least one result survives filtering and the event was raised.
			SubjectAndQueryResults[] array = results.ToArray();
			if (array.Length == 0)
			{
				return false;
			}

			this.OpenConditionAndTestStream.TraceEvent (TraceEventType.Information, 0, "QuerySession.AnnounceRefreshedResults(count: {0})", array.Length);
			// Only results the current query accepts are announced.
			var refreshedResults = this.FilterResults (array);
			if (refreshedResults == null || refreshedResults.Length == 0)
			{
				return false;
			}

			this.OnResultsRefreshed (new MethodContextRegistryTree (refreshedResults));
			return true;
		}

		internal bool BatchBuildPaneAndTestStream (IEnumerable<SubjectAndQueryResults> results)
		{
			// Same flow as UnregisterMenuAndTestStream, but it raises the removal event.
			SubjectAndQueryResults[] array = results.ToArray();
			if (array.Length == 0)
			{
				return false;
			}

			this.OpenConditionAndTestStream.TraceEvent (TraceEventType.Information, 0, "QuerySession.AnnounceRemovedResults(count: {0})", array.Length);
			var subjectsToRemove = this.FilterResults (array);
			if (subjectsToRemove == null || subjectsToRemove.Length == 0)
			{
				return false;
			}

			this.OnResultsRemoved (new MethodContextRegistryTree (subjectsToRemove));
			return true;
		}

		/// <summary>
		/// True only when a context exists and its UncheckSolution flags include the route's Layer
		/// flag; both route handlers below return early otherwise.
		/// </summary>
		protected bool CloneActivityAndTestStream (Route route)
		{
			// Copied to a local so a concurrent Dispose that sets Context to null cannot slip
			// between the null check and the use.
			var localContext = this.Context;
			return localContext != null && localContext.UncheckSolution.HasBitFlag (route.Layer);
		}

		internal virtual void TestMethodAndTestStream (Route route)
		{
			if (!this.CloneActivityAndTestStream (route))
			{
				return;
			}

			// Results touched by the route are announced as refreshed; a null or empty selection
			// raises nothing.
			SubjectAndQueryResults[] subjectAndQueryResults = this.SelectResults (mapper => mapper.AllocateCommandAndTestStream(route));

			if (subjectAndQueryResults != null && subjectAndQueryResults.Length != 0)
			{
				this.UnregisterMenuAndTestStream (subjectAndQueryResults);
			}
		}

		internal virtual void QuotePackageAndTestStream (Route route)
		{
			if (!this.CloneActivityAndTestStream (route))
			{
				return;
			}

			// Same as TestMethodAndTestStream with the mapper's other per-route lookup; these
			// results are also announced as refreshed, not removed.
			SubjectAndQueryResults[] subjectAndQueryResults = this.SelectResults(mapper => mapper.PublishDockingPaneAndTestStream (route));

			if (subjectAndQueryResults != null && subjectAndQueryResults.Length != 0)
			{
				this.UnregisterMenuAndTestStream (subjectAndQueryResults);
			}
		}

		public event EventHandler<MethodContextRegistryTree> dataIDAndcancelInitialized
		{
			add
			{
				// Lock-free subscribe: combine the handler with the current list and swap it in
				// with CompareExchange; if another thread changed the field in between, retry from
				// the value it returned.
				EventHandler<MethodContextRegistryTree> eventHandler = this.resultsRefreshed;
				EventHandler<MethodContextRegistryTree> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<MethodContextRegistryTree> value2 = (EventHandler<MethodContextRegistryTree>)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<MethodContextRegistryTree>>(ref this.resultsRefreshed, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				// Mirrors add with Delegate.Remove; removing a handler that was never added leaves
				// the list unchanged.
				EventHandler<MethodContextRegistryTree> eventHandler = this.resultsRefreshed;
				EventHandler<MethodContextRegistryTree> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<MethodContextRegistryTree> value2 = (EventHandler<MethodContextRegistryTree>)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<MethodContextRegistryTree>>(ref this.resultsRefreshed, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		private void OnResultsRefreshed (MethodContextRegistryTree args)
		{
			// Copied to a local so an unsubscribe on another thread cannot null the field between
			// the null check and the call.
			EventHandler<MethodContextRegistryTree> updated = this.resultsRefreshed;
			updated?.Invoke (this, args);
		}

		public event EventHandler<MethodContextRegistryTree> versionAndcancelInitialized
		{
			add
			{
				// Same compare-and-swap loop as the refresh event, applied to resultsRemoved.
				EventHandler<MethodContextRegistryTree> eventHandler = this.resultsRemoved;
				EventHandler<MethodContextRegistryTree> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<MethodContextRegistryTree> value2 = (EventHandler<MethodContextRegistryTree>)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<MethodContextRegistryTree>>(ref this.resultsRemoved, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler<MethodContextRegistryTree> eventHandler = this.resultsRemoved;
				EventHandler<MethodContextRegistryTree> eventHandler2;
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<MethodContextRegistryTree> value2 = (EventHandler<MethodContextRegistryTree>)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<MethodContextRegistryTree>>(ref this.resultsRemoved, value2, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		private void OnResultsRemoved (MethodContextRegistryTree args)
		{
			EventHandler<MethodContextRegistryTree> updated = this.resultsRemoved;
			updated?.Invoke (this, args);
		}

		/// <summary>
		/// Builds the query for one domain set; returning null drops that subject from the rebuilt
		/// query.
		/// </summary>
		protected abstract AssistantEditorRegistryTree RemoveResourceAndTestStream (DomainInvokerRegistryTree domains);

		private void DisposeMaintainer()
		{
			// The field is nulled after disposal, so a second call does nothing.
			if (this.Maintainer != null)
			{
				this.Maintainer.Dispose();
				this.Maintainer = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// base.Dispose runs in finally, so it still runs if disposing the maintainer throws;
			// nulling the event fields drops every subscriber.
			try
			{
				if (disposing)
				{
					this.DisposeMaintainer();

					this.currentQuery = null;
					this.resultsRefreshed = null;
					this.resultsRemoved = null;
					this.Context = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		// LINQ
		private static Subject SelectSubject (Subject subject)
		{
			return subject;
		}

		// LINQ
		private DomainInvokerRegistryTree GetSubjectDomains (Subject subject)
		{
			return this.GetDomains (subject);
		}

		// LINQ
		private SelectionFactoryRegistryTree<Subject, AssistantEditorRegistryTree> CreateQuery (KeyValuePair<Subject, DomainInvokerRegistryTree> entry)
		{
			return new SelectionFactoryRegistryTree<Subject, AssistantEditorRegistryTree> (entry.Key,
				this.RemoveResourceAndTestStream (entry.Value));
		}

		// LINQ
		private static bool HasQuery (SelectionFactoryRegistryTree<Subject, AssistantEditorRegistryTree> pair)
		{
			return pair.query != null;
		}

		// LINQ
		private static Subject GetSubject (SelectionFactoryRegistryTree<Subject, AssistantEditorRegistryTree> pair)
		{
			return pair.subject;
		}

		// LINQ
		private static DeploymentManagerRegistryTree CreateMapper (SelectionFactoryRegistryTree<Subject, AssistantEditorRegistryTree> pair)
		{
			return new DeploymentManagerRegistryTree (pair.query);
		}

		// LINQ
		private Domain GetDomain (Subject subject)
		{
			// Only reached from GetDomains after SubjectDomainMap was checked for null under
			// domainLock.
			return this.SubjectDomainMap.LoadWindow(subject);
		}
	}
}
