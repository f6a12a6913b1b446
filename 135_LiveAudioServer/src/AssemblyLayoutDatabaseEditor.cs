/*
 * Mirrors the global snapshot-recall flag into RequestedState and tells subscribers through
 * RequestedStateChanged whenever that mirrored value flips. The constructor hooks the reporter's
 * static change event. Each notification copies SnapshotIsBeingRecalled into the property, whose
 * setter raises the event only on a real change. Handlers are added and removed with lock-free
 * compare-and-swap loops.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device.TxBuffering;

namespace LiveAudioServer
{
	[Export(typeof (IRequestsGlobalRenraTroTxBuffering))]
	internal sealed class AssemblyLayoutDatabaseEditor : IRequestsGlobalRenraTroTxBuffering
	{
		private bool _requestedState;

		public bool RequestedState
		{
			get { return _requestedState; }
			private set
			{
				// Skipping equal values means repeated notifications with the same recall state
				// raise no event.
				if (_requestedState == value)
					return;

				_requestedState = value;
				OnRequestedStateChanged();
			}
		}

		private AssemblyLayoutDatabaseEditor ()
		{
			// RequestedState keeps its default false until the reporter first raises its event,
			// because the current recall state is not read here.
			SnapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += OnSnapshotIsBeingRecalledChanged;
		}

		private void OnSnapshotIsBeingRecalledChanged (object sender, EventArgs e)
		{
			RequestedState = SnapshotRecallStateReporter.SnapshotIsBeingRecalled;
		}

		private volatile EventHandler
			_requestedStateChanged;

		public event EventHandler RequestedStateChanged
		{
			add
			{
				EventHandler
					savedHandler,
					currentHandler = _requestedStateChanged;

				do
				{
					savedHandler = currentHandler;
					var newHandler = (EventHandler)
						Delegate.Combine (savedHandler, value);
					// If another thread replaced the delegate in the meantime, the loop retries
					// with the newer one, so concurrent subscriptions are not lost.
					currentHandler =  Interlocked.CompareExchange (ref _requestedStateChanged, newHandler, savedHandler);
				} while (savedHandler != currentHandler);
			}
			remove
			{
				EventHandler
					savedHandler,
					currentHandler = _requestedStateChanged;

				do
				{
					savedHandler = currentHandler;
					var newHandler = (EventHandler)
						Delegate.Remove (savedHandler, value);
					currentHandler =  Interlocked.CompareExchange (ref _requestedStateChanged, newHandler, savedHandler);
				} while (savedHandler != currentHandler);
			}
		}

		private void OnRequestedStateChanged ()
		{
			// The handler is copied to a local so that a concurrent removal cannot make the field
			// null between the check and the call.
			var handler = _requestedStateChanged;
			if (handler != null)
				handler (this, EventArgs.Empty);
		}
	}
}
