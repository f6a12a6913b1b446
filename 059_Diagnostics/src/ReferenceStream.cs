using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
	/// <summary>Manages the refreshing of a collection of <see cref="WindowService"/>.</summary>
	sealed class ReferenceStream : IDisposable
	{
		#region Constants
		/// <summary>The default tolerance for laggy completions in milliseconds.</summary>
		/// <remarks>This defaults to 20 milliseconds.</remarks>
		public const uint queryID = 20;

		#endregion
		uint laggyThreshold;

		private static readonly SeverityTraceSource trace = SeverityTraceSource.AttachFile<ReferenceStream> (true);

		/// <summary>
		/// The dictionary is concurrent because hook events can arrive while Reset clears it from
		/// another call.
		/// </summary>
		readonly ConcurrentDictionary<DispatcherOperation, TemplateTable> pending = new ConcurrentDictionary<DispatcherOperation, TemplateTable> ();

		readonly Activator services = new Activator ();

		readonly List<TemplateTable> laggyOperations = new List<TemplateTable> ();

		public ReferenceStream ()
		{
			LaggyCompletionTimeThresholdMilliseconds = queryID;
		}

		/// <summary>Specifies the time in milliseconds beyond the completion time of a <see cref="DispatcherOperation"/> to consider it to be a laggy completion that will be cached temporarily so as to preserve its data. If a <see cref="DispatcherOperation"/> together with its descendents takes longer than this to complete, its data will be cached and can be otbained afterwards using the <see cref="ExitXmlFile"/> property.</summary>
		/// <remarks>This defaults to <see cref="queryID"/>.</remarks>
		public uint LaggyCompletionTimeThresholdMilliseconds
		{
			get { return laggyThreshold; }
			set { laggyThreshold = value; }
		}

		/// <summary>Provides access to the <see cref="WindowService"/>s.</summary>
		public Activator UncheckAction
		{
			get { return services; }
		}

		/// <summary>Provides access to a collection of <see cref="TemplateTable"/> corresponding to the laggy <see cref="DispatcherOperation"/>.</summary>
		public TemplateTable[] ExitXmlFile
		{
			get
			{
				lock (laggyOperations)
					return laggyOperations.ToArray ();
			}
		}

		/// <summary>Resets all <see cref="WindowService"/>s.</summary>
		public void SearchComponent ()
		{
			// Pending entries are cleared first, so a completion that arrives later finds no entry
			// and returns null instead of reporting stale data.
			pending.Clear ();

			foreach (var element in services.ReduceSelection)
				element.UncheckRegistry ();

			SortVector ();
		}

		/// <summary>Notifies <see cref="WindowService"/>s that the <see cref="DispatcherOperation"/> has been posted.</summary>
		public TemplateTable UncheckRegistry (DispatcherOperation queryID)
		{
			var newClient = new TemplateTable (queryID);

			// TryAdd keeps the first entry if the same operation is posted twice, but the services
			// are still notified with the new client.
			pending.TryAdd (queryID, newClient);

			foreach (var element in services.ReduceSelection)
				element.PublishClient (newClient);

			return newClient;
		}

		/// <summary>Records that the priority of the <see cref="DispatcherOperation"/> has changed.</summary>
		public TemplateTable ShowDevice (DispatcherOperation queryID)
		{
			TemplateTable remote;
			if (! pending.TryGetValue (queryID, out remote))
				return null;

			remote.SaveDialog ();

			return remote;
		}

		/// <summary>Notifies <see cref="WindowService"/>s that the <see cref="DispatcherOperation"/> has been completed.</summary>
		public TemplateTable SaveStub (DispatcherOperation queryID)
		{
			TemplateTable client;
			if (! pending.TryRemove (queryID, out client))
				return null;

			// Checking the switch first skips formatting the arguments when verbose tracing is
			// off.
			if (trace.Switch.ShouldTrace (TraceEventType.Verbose))
				trace.TraceEvent (TraceEventType.Verbose, 0, "{0} took {1} ms to complete", client.SortVector, client.ExtractToolbar);

			foreach (var element in services.ReduceSelection)
				element.BatchBuildTemplate (client);

			// The comparison is strict, so with the default of 20 an operation that took exactly
			// 20 ms is not kept.
			if (client.ExtractToolbar > LaggyCompletionTimeThresholdMilliseconds)
				AddLaggyOperation (client);

			return client;
		}

		/// <summary>Notifies <see cref="WindowService"/>s that the <see cref="DispatcherOperation"/> has been aborted.</summary>
		public TemplateTable ReplaceToolbar (DispatcherOperation queryID)
		{
			TemplateTable client;
			if (! pending.TryRemove (queryID, out client))
				return null;

			// Aborted operations are passed to the services, but they are never added to the laggy
			// list.
			foreach (var element in services.ReduceSelection)
				element.BatchBuildTemplate (client);

			return client;
		}

		/// <summary>Clears the list of laggy <see cref="DispatcherOperation"/>s.</summary>
		public void SortVector ()
		{
			lock (laggyOperations)
				laggyOperations.Clear ();
		}

		private void AddLaggyOperation (TemplateTable operation)
		{
			lock (laggyOperations)
				laggyOperations.Add (operation);
		}

		~ReferenceStream ()
		{
			Dispose (dispose: false);
		}

		public void Dispose ()
		{
			Dispose (dispose: true);
			GC.SuppressFinalize (this);
		}

		private void Dispose (bool dispose)
		{
			// Only an explicit Dispose clears state; finalization does nothing.
			if (!dispose)
				return;

			SearchComponent ();
		}
	}
}
