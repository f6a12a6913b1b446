#region Std Usings

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

#endregion

#region Proj Usings

using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.RoutingEngine.Snapshotting;

#endregion

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// A singleton object that requests buffering of routing commands to devices en masse while a snapshot is loading.
	/// </summary>
	    [Export(typeof (IRequestsGlobalRenraTroTxBuffering))]
	    [PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SnapshotTxBufferingRequests : IRequestsGlobalRenraTroTxBuffering
	{
		#region RequestedState

		private bool requestedState;
		private readonly List<SnapshotLoader> snapshotLoaders = new List<SnapshotLoader>();

		public bool RequestedState
		{
			get { return requestedState; }
			private set
			{
				//If the value hasn't changed then abandon
				if ( requestedState == value )
				{
					// Unchanged values raise no event, so handlers see only real transitions.
					return;
				}

				//Store the new state
				requestedState = value;

				//Raise an event to inform any that are listening that the state of the buffering subsystem has changed
				OnRequestedStateChanged();
			}
		}

		private EventHandler requestedStateChanged;

		/// <summary>
		/// Event that is called when the RequestedState has changed.
		/// </summary>
		public event EventHandler RequestedStateChanged
		{
			// Compare-and-swap loop: if another thread changed the delegate between read and
			// write, the loop retries with the new value so no handler is lost.
			add
			{
				//Stash the event handler in a temporary location
				EventHandler current = requestedStateChanged;
				EventHandler original;

				//Loop until we can install the new event handler, as it's thread-agnostic
				do
				{
					//fetch the current event handler
					original = current;

					//Combine the new value with the event value
					var combined = (EventHandler)Delegate.Combine(original,
																	  value);

					//install the new event handler copy-wise
					current =
						System.Threading.Interlocked.CompareExchange( ref requestedStateChanged,
																	  combined,
																	  original );
				}
				while ( current != original );
			}
			// Same retry loop as add, so concurrent removals do not restore a removed handler.
			remove
			{
				//Stash the event handler in a temporary location
				EventHandler current = requestedStateChanged;
				EventHandler original;

				//Loop until we can install the new event handler, as it's thread-agnostic
				do
				{
					//fetch the current event handler
					original = current;

					//Remove the given event handler
					var remaining = (EventHandler)Delegate.Remove( original, value );

					//install the new event handler copy-wise
					current =
						System.Threading.Interlocked.CompareExchange( ref requestedStateChanged,
																	  remaining,
																	  original );
				}
				while ( current != original );
			}
		}

		/// <summary>
		/// Raises the RequestedStateChanged event.
		/// </summary>
		private void OnRequestedStateChanged()
		{
			// Copying to a local first means a handler removed on another thread cannot null the
			// field between the check and the call.
			var handler = requestedStateChanged;
			if ( handler != null )
			{
				handler( this, EventArgs.Empty );
			}
		}
		#endregion

		#region CTOR

		[ImportingConstructor]
		private SnapshotTxBufferingRequests( SnapshotLoaderRegistry snapshotLoaderRegistry )
		{
			foreach ( var snapshotLoader in snapshotLoaderRegistry.GetAllSnapshotLoaders() )
			{
				// Subscribes to loaders that exist at construction only; loaders added later are
				// not watched.
				snapshotLoaders.Add( snapshotLoader );
				snapshotLoader.IsLoadingSnapshotChanged += HandleIsLoadingSnapshotChanged;
			}
		}

		/// <summary>
		/// Sample the loading state of a snapshot loader whenever it changes.
		/// </summary>
		/// <param name="sender">The snapshot loader from which this event originated.</param>
		/// <param name="e">The event args.</param>
		private void HandleIsLoadingSnapshotChanged(object sender, EventArgs e)
		{
			//Buffer while any watched snapshotloader is still loading.
			RequestedState = snapshotLoaders.Exists( snapshotLoader => snapshotLoader.IsLoadingSnapshot );
		}

		#endregion
	}
}
