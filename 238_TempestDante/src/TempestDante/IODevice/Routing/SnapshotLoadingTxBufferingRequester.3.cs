/*
 * This class turns the loading state of snapshot loaders into one global transmit-buffering
 * request. RequestedState is true while any loader present at construction reports
 * IsLoadingSnapshot. Each loader's change event recomputes the state across all of them. The event
 * is raised only when the value actually flips, and handlers are added and removed through a
 * lock-free compare-and-swap loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.RoutingEngine.Snapshotting;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// Requests global transmit buffering while a snapshot loader reports that it is
	/// loading a snapshot.
	/// </summary>
	[Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class SnapshotLoadingTxBufferingRequester : IRequestsGlobalRenraTroTxBuffering
	{
		public bool RequestedState
		{
			get => requestedState;
			private set
			{
				// Repeated values raise nothing. For example, with loaders A and B: A starts
				// (false to true, raised), B starts (stays true, silent), A ends (still true
				// because of B, silent), B ends (true to false, raised).
				if (requestedState == value) {
					return;
				}

				requestedState = value;
				OnRequestedStateChanged();
			}
		}

		public event EventHandler RequestedStateChanged
		{
			add
			{
				// The loop combines the last-read delegate with the new handler and publishes the
				// result only if the field still holds that delegate. Otherwise another thread
				// changed it, and the loop retries from the returned value.
				var key = requestedStateChanged;
				while (true)
				{
					var syncRoot = key;
					var comparand = (EventHandler) Delegate.Combine(syncRoot, value);
					key = Interlocked.CompareExchange(ref requestedStateChanged, comparand, syncRoot);
					if (key == syncRoot) {
						break;
					}
				}
			}
			remove
			{
				var key = requestedStateChanged;
				while (true)
				{
					var syncRoot = key;
					var comparand = (EventHandler) Delegate.Remove(syncRoot, value);
					key = Interlocked.CompareExchange(ref requestedStateChanged, comparand, syncRoot);
					if (key == syncRoot) {
						break;
					}
				}
			}
		}


		[ImportingConstructor]
#pragma warning disable IDE1006
		SnapshotLoadingTxBufferingRequester(SnapshotLoaderRegistry snapshotLoaderRegistry)
#pragma warning restore IDE1006
		{
			// Loaders are subscribed only once, at construction; loaders registered later are
			// never observed. Buffering is requested while any of them is loading.
			foreach (var snapshotLoader in snapshotLoaderRegistry.GetAllSnapshotLoaders()) {
				// The list is kept so that each recomputation queries every loader, not just the
				// one that fired.
				snapshotLoaders.Add(snapshotLoader);
				snapshotLoader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
			}
		}


		private bool requestedState;
		private EventHandler requestedStateChanged;
		private readonly List<SnapshotLoader> snapshotLoaders = new List<SnapshotLoader>();

		#region Private Functions

		private void OnRequestedStateChanged()
		{
			// Copying the delegate to a local means a handler removed concurrently cannot null the
			// reference between the check and the call.
			var handler = this.requestedStateChanged;
			if (handler != null) {
				handler(this, EventArgs.Empty);
			}
		}

		private void HandleIsLoadingSnapshotChanged(object sender, EventArgs e)
		{
			// Sender and arguments are ignored. On an empty loader list, Exists yields false.
			RequestedState = snapshotLoaders.Exists(snapshotLoader => snapshotLoader.IsLoadingSnapshot);
		}

		#endregion
	}
}
