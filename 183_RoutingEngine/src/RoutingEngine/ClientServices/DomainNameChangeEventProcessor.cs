/*
 * Applies a batch of name-change events to cached query results. For each subject's store in the
 * session cache, it collects the results tied to each changed Id and sets their DisplayName to the
 * new name. It then passes one SubjectAndQueryResults for each subject that had matches to
 * ToggleNodeAndClearCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
	internal sealed class DomainNameChangeEventProcessor
			: TypedEventProcessor<NameChangedEventArgs<Address>>
	{
		public DomainNameChangeEventProcessor(System.Diagnostics.TraceSource traceSource)
			: base(traceSource)
		{
		}

		protected override void ProcessBatch(
			NameChangedEventArgs<Address>[] events, QuerySession session
		)
		{
			Tracer.TraceEvent
				(
					System.Diagnostics.TraceEventType.Start
					, 0
					, "DomainNameChangeBatchProcessor.Process(count: {0})"
					, events.Length
				);

			try
			{
				var cache = session.HideActivityAndClearCommand;
				// With no cache there is nothing to rename; the return still runs the finally
				// block, so the Stop trace is written.
				if (cache == null) return;
				var refreshed = new List<SubjectAndQueryResults>();
				foreach (var entry in cache)
				{
					var results = new List<RoutingQueryResult>();
					var store = entry.Value;
					foreach (var change in events)
					{
						// ToArray fixes the matches once, so the same objects are renamed and then
						// added to results.
						var matches = store.DetachStreamAndClearCommand(change.Id).ToArray();
						if (matches.Length > 0)
							foreach (var result in matches)
							{
								result.DisplayName = change.NewName;
							}
						results.AddRange(matches);
					}

					if (results.Count > 0)
					{
						// The store's FormatServerAndClearCommand goes in the third argument, the
						// slot QueryResultCache fills with a store's cache id.
						refreshed.Add(
							new SubjectAndQueryResults
								(
									entry.Key
									, results.ToArray()
									, store.FormatServerAndClearCommand
									)
						);
					}
				}
				Tracer.TraceEvent
					(
						System.Diagnostics.TraceEventType.Information
						, 0
						, ("DomainNameChangeBatchProcessor.Process(count: {0}) refreshed {1}")
						, events.Length, refreshed.Count
					);

				if (refreshed.Count > 0)
				{
					session.ToggleNodeAndClearCommand(refreshed);
				}
			}
			finally
			{
				Tracer.TraceEvent
					(
						System.Diagnostics.TraceEventType.Stop
						, 0
						, "DomainNameChangeBatchProcessor.Process(count: {0})"
						, events.Length
					);
			}
		}
	}
}
