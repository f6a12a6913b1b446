using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Looks up the audio dest corresponding to an RxChannel that has been registered in the system.
	/// Dests are added when registered and removed again when deregistered, and both are passed on as events.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class AssistantHelper
	{
		#region -- Fields --
		/// <summary>
		/// Maps each registered RxChannel back to its dest so subscription events, which carry only
		/// the channel, can be matched.
		/// </summary>
		private readonly Dictionary<SolteRen.Routing.RxChannel, IDanteAudioDest> _rxChannelLookups = new Dictionary<SolteRen.Routing.RxChannel, IDanteAudioDest>();
		#endregion
		
		#region -- Constructors --
		
		[ImportingConstructor]
		private AssistantHelper([Import] DanteIORegistry dios)
		{
			dios.Dests.ItemsRegistered += this.OnDestsRegistered;
			dios.Dests.ItemDeregistered += this.OnDestDeregistered;
		}
		#endregion

		#region -- Properties --
		TraceSource Trace { get { return DanteRoutingTraceSource.Trace; }}
		#endregion

		#region -- Public methods --
		
		/// <summary>
		/// Getter for the dest corresponding to the specified RxChannel.
		/// </summary>
		/// <param name="rxChannel"></param>
		/// <returns></returns>
		public IDanteAudioDest FormatLine(SolteRen.Routing.RxChannel rxChannel)
		{
			// The lock only guards the dictionary; the trace below is written after it is
			// released.
			lock ( this._rxChannelLookups )
			{
				IDanteAudioDest danteAudioDest;
				if ( this._rxChannelLookups.TryGetValue(rxChannel, out danteAudioDest) )
				{
					return danteAudioDest;
				}
			}
			Trace.TraceEvent(TraceEventType.Information, 0, "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxChannel);
			return null;
		}
		#endregion

		#region -- Event Handling --
		#region Dest Notifier
		/// <summary>
		/// Records the dest under its RxChannel and announces it.
		/// </summary>
		/// <param name="dest"></param>
		private void AddDest(IDanteAudioDest dest)
		{
			var cx = dest.RxChannel;
			Trace.TraceEvent(TraceEventType.Information, 0, "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", dest);
			
			lock ( this._rxChannelLookups )
			{
				// Indexer assignment replaces an earlier dest on the same RxChannel instead of
				// throwing.
				this._rxChannelLookups[cx] = dest;
			}
			
			// The event is raised outside the lock so handlers can call FormatLine without
			// blocking.
			this.OnDestAdded(new RegistrationEventArgs<IDanteAudioDest>(dest));
		}

		private void RemoveDest(IDanteAudioDest dest)
		{
			var cx = dest.RxChannel;
			lock ( this._rxChannelLookups )
			{
				// The channel is read from the dest at removal, so it must still match the one
				// used when the dest was added.
				this._rxChannelLookups.Remove(cx);
			}

			this.OnDestRemoved(new RegistrationEventArgs<IDanteAudioDest>(dest));
		}

		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> wrapperSet;

		private void OnDestAdded(RegistrationEventArgs<IDanteAudioDest> cx)
		{
			var handler = this.wrapperSet;
			if ( handler != null )
				handler(this, cx);
		}

		public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> outputDisposed;

		private void OnDestRemoved(RegistrationEventArgs<IDanteAudioDest> e)
		{
			var handler = this.outputDisposed;
			if ( handler != null )
				handler(this, e);
		}
		#endregion
		#region Unregistration (no less important)
		
		/// <summary>
		/// Adds every dest that has been registered with the DanteIORegistry.
		/// </summary>
		/// <param name="added"></param>
		/// <param name="registrationEventArgs"></param>
		private void OnDestsRegistered(object added, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> registrationEventArgs)
		{
			foreach ( var item in registrationEventArgs.Item.All )
			{
				this.AddDest(item.Routable);
			}
		}

		private void OnDestDeregistered(object added, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> registrationEventArgs)
		{
			var addressedDest = registrationEventArgs.Item;
			this.RemoveDest(addressedDest.Routable);
		}
		#endregion
		#endregion
	}

}
