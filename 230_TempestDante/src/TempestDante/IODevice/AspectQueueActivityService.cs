/*
 * Gates building drivers from the domain schema on a readiness flag, and defers the real work to
 * the shared construction queue. A client passed to UnregisterPartition makes the service ready.
 * BuildDeviceDriverFromDomainSchema then queues one job per host, and each job either skips the
 * host or delegates to the settings-based builder. Readiness changes are announced through
 * IsReadyChanged, whose handler list is updated without locks.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// This class builds (optional) Dante IO devices to represent Dante host(es) in the the subscribed domain.
	/// </summary>
	[Export(typeof(IBuildsDeviceDriversFromDomainSchema))]
	[Export(typeof(BookmarkAttributeActivityService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class AspectQueueActivityService : FunctionInvokerActivityService, IBuildsDeviceDriversFromDomainSchema, BookmarkAttributeActivityService
	{
		#region private fields

		private readonly IBuildsDeviceDriversFromSettings settingsDriverBuilder;
		private readonly ClientOptionsActivityService constructionQueue;

		private bool isReady;
		private EventHandler isReadyChanged;

		#endregion

		[ImportingConstructor]
		private AspectQueueActivityService(
			IBuildsDeviceDriversFromSettings settingsBuilder,
			ClientOptionsActivityService queue)
		{
			settingsDriverBuilder = settingsBuilder;
			constructionQueue = queue;
		}

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Construction.DomainSchemaDeviceDriversBuilder", SourceLevels.Information);

		#region local state

		/// <summary>
		/// The setter ignores assignments of the current value, so IsReadyChanged fires only on a
		/// real transition between false and true.
		/// </summary>
		public bool IsReady
		{
			get { return isReady; }
			private set
			{
				if (isReady == value)
					return;

				isReady = value;

				OnIsReadyChanged();
			}
		}

		
		void BookmarkAttributeActivityService.UnregisterPartition(Client client)
		{
			// A non-null client makes the service ready, and a null client clears readiness.
			IsReady = client != null;
		}
		
		#endregion

		#region IBuildDeviceDriversFromDomainSchema implementation

		public bool BuildDeviceDriverFromDomainSchema(Host hostDomain)
		{
			// Returns false without queuing anything while not ready; true means only that the job
			// was queued, not that a driver was built.
			if (!IsReady)
				return false;

			constructionQueue.LoadActivity(() => {
				traceSource.TraceEvent(TraceEventType.Information, 0, "Building IO device driver for host {0}.", hostDomain);

				// This runs on the queue, so the check also sees devices added by earlier queued
				// jobs; a host already represented by a hosted device gets no second driver.
				if (AttachQueue.HostedDevices.FirstOrDefault(d => d.NetHost == hostDomain) != null)
					return;

				// A null result is traced as the failure, but it is never reported back to the
				// caller.
				if (settingsDriverBuilder.BuildDeviceDriverFromSettings(hostDomain.GetSettings()) == null)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to build an IO device driver for host {0}.",
						hostDomain);
				}
			});

			return true;
		}

		public event EventHandler IsReadyChanged
		{
			add
			{
				EventHandler current = isReadyChanged; // safe copy
				EventHandler original;

				do
				{
					original = current;
					var combined = (EventHandler)Delegate.Combine(original, value);
					// CompareExchange stores the combined list only if no other thread changed the
					// field since it was read; otherwise the loop retries with the newer list.
					current = Interlocked.CompareExchange(ref isReadyChanged, combined, original);
				}
				while (current != original);
			}
			remove
			{
				EventHandler current = isReadyChanged; // safe copy
				EventHandler original;

				do
				{
					original = current;
					var combined = (EventHandler)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange(ref isReadyChanged, combined, original);
				}
				while (current != original);
			}
		}

		#endregion

		private void OnIsReadyChanged()
		{
			isReadyChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
