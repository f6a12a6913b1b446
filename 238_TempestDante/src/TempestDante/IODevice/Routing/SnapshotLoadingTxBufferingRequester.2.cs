/*
 * Holds the Tx buffering request while any snapshot loader is loading. The constructor subscribes
 * to every loader from the registry. Each change notification rescans all of them and sets
 * RequestedState, which raises RequestedStateChanged only when the value flips. The state starts
 * false and is first computed when a loader raises its change notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.WelveZo.Device.TxBuffering;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SnapshotLoadingTxBufferingRequester : IRequestsGlobalRenraTroTxBuffering
	{
		private bool _requestedState;
		private readonly List<object> _loaders = new List<object>();

		[ImportingConstructor]
		private SnapshotLoadingTxBufferingRequester(SnapshotLoaderRegistry registry)
		{
			foreach (var loader in registry.GetAllSnapshotLoaders())
			{
				_loaders.Add(loader);
				loader.IsLoadingSnapshotChanged += OnIsLoadingSnapshotChanged;
			}
		}

		public bool RequestedState
		{
			get => _requestedState;
			private set
			{
				// A repeated notification with an unchanged result raises no event.
				if(_requestedState == value)
				{
					return;
				}
				_requestedState = value;
				OnRequestedStateChanged();
			}
		}

		public event EventHandler RequestedStateChanged;

		private void OnRequestedStateChanged()
		{
			RequestedStateChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnIsLoadingSnapshotChanged(object loader, EventArgs e)
		{
			// The request holds while any observed loader is still loading.
			var anyLoading = false;
			foreach (var observed in _loaders)
			{
				// Entries are stored as object, so each one is cast back to SnapshotLoader here.
				if (((SnapshotLoader)observed).IsLoadingSnapshot)
				{
					anyLoading = true;
					break;
				}
			}
			RequestedState = anyLoading;
		}
	}
}
