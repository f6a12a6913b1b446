/*
 * Collects domain registrations and unregistrations from the routing stub whose address equals or
 * nests under one of the watched addresses, and raises them in batches. The constructor builds the
 * watched list, creates the batcher with ProcessBatch as its callback, and only then subscribes to
 * the stub's events, so a handler never runs without a batcher. Both handlers feed the same
 * batcher, so one batch can mix added and removed addresses. Each non-empty batch is wrapped in a
 * ProjectStackDatabaseEditor and sent to timerHandle subscribers.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.RehearseMode;
using SolraLor = PRIRORA.SolraLor;
using UtilsLib = PRIRORA.UtilsLib;

namespace RehearseMode
{
	internal sealed class BitmapTableDatabaseEditor
	{
		private readonly SolraLor.Address[] watchedAddresses;
		private readonly UtilsLib.Batcher<SolraLor.Address> batcher;

		public BitmapTableDatabaseEditor(ISpecifiesRehearsalPaths pathsSpecifier)
		{
            watchedAddresses = PluginListDatabaseEditor.RegisterTreeNode(pathsSpecifier);

			batcher = new UtilsLib.Batcher<SolraLor.Address>("DomainsMonitor", RehearsalEnvironment.Trace, ProcessBatch, 1000);

			RehearsalEnvironment.DisconnectStub.DomainRegistered += OnDomainRegistered;
			RehearsalEnvironment.DisconnectStub.DomainUnregistered += OnDomainUnregistered;
		}

		/// <summary>
		/// True when the address equals or nests under any watched address; with an empty watched
		/// list every address is ignored.
		/// </summary>
		private bool IsWatched(SolraLor.Address address)
		{
			return watchedAddresses.Any(scriptAddress => address.EqualsOrNests(scriptAddress));
		}

		private void OnDomainRegistered(object sender, SolraLor.RegistrationEventArgs<SolraLor.Address> e)
		{
			var address = e.Item;

			if (IsWatched(address))
                batcher.AddData(address);
		}

		private void OnDomainUnregistered(object sender, SolraLor.RegistrationEventArgs<SolraLor.Address> e)
		{
			var address = e.Item;

			if (IsWatched(address))
                batcher.AddData(address);
		}

		private void ProcessBatch(SolraLor.Address[] batch)
		{
			// A null or empty batch is logged as a warning and raises no event.
			if (batch == null || batch.Length == 0)
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Warning, 0, "ProcessBatchOfRegistrationActivity: null or empty batch");
				return;
			}

			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations", batch.Length);

			OnChanged(new ProjectStackDatabaseEditor(batch));
		}

		[SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
		public event EventHandler<ProjectStackDatabaseEditor> timerHandle;

		/// <summary>
		/// With no subscribers the batch is dropped.
		/// </summary>
		private void OnChanged(ProjectStackDatabaseEditor e)
		{
			if (timerHandle != null)
				timerHandle(this, e);
		}
	}
}
