/*
 * Keeps a map from receive channel to Dante audio destination and relays DanteIORegistry's
 * destination registrations as its own events. Each registered destination is stored and then
 * announced through DestsRegistered. Each deregistered one is removed and then announced through
 * DestDeregistered. GetDanteAudioDest reads the same map under a lock on the dictionary, and
 * events are raised outside that lock on whichever thread the registry used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Maps receive channels to their Dante audio destinations, and notifies listeners when destinations
    /// are registered or deregistered.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class NetworkEditor
    {
        private readonly Dictionary<SolteRen.Routing.RxChannel, IDanteAudioDest> _rxChannelToDanteDest = new Dictionary<SolteRen.Routing.RxChannel, IDanteAudioDest>();

        [ImportingConstructor]
        NetworkEditor([Import] DanteIORegistry danteIoRegistry)
        {
            // Subscribed in the constructor, so only registrations raised after this shared part
            // is created reach the map.
            danteIoRegistry.Dests.ItemsRegistered += OnDestsRegistered; danteIoRegistry.Dests.ItemDeregistered += OnDestDeregistered;
        }

        private TraceSource Trace { get { return DanteRoutingTraceSource.Trace; } }

        public IDanteAudioDest GetDanteAudioDest(SolteRen.Routing.RxChannel rxe)
        {
            lock(_rxChannelToDanteDest)
            {
                IDanteAudioDest dest;
                // The lock is released before tracing, and a channel with no entry yields null
                // rather than an exception.
                if(_rxChannelToDanteDest.TryGetValue(rxe, out dest))
                {
                    return dest;
                }
            }

            Trace.TraceEvent(TraceEventType.Information, 0, "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxe);
            return null;
        }

        private void StartMonitoringDanteDestSubscriptions(IDanteAudioDest dest)
        {
	        var rxe = dest.RxChannel;
	        Trace.TraceEvent(TraceEventType.Information, 0, "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", dest);

	        lock(_rxChannelToDanteDest)
	        {
                // Indexer assignment silently replaces an existing entry for the same channel
                // instead of throwing.
                _rxChannelToDanteDest[rxe] = dest;
            }

	        // The map is updated before the event is raised, so handlers can already resolve this
	        // destination by its channel.
	        RaiseDestsRegistered(new RegistrationEventArgs<IDanteAudioDest>(dest));
        }

        private void UnsubscribeFromRxSubsChanges(IDanteAudioDest dest)
        {
	        var rxe = dest.RxChannel;

	        lock(_rxChannelToDanteDest)
	        {
		        // Removing a channel that is not present simply returns false, so a repeated
		        // deregistration still raises the event.
		        _rxChannelToDanteDest.Remove(rxe);
	        }

	        RaiseDestDeregistered(new RegistrationEventArgs<IDanteAudioDest>(dest));
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestDeregistered;
        private void RaiseDestDeregistered(RegistrationEventArgs<IDanteAudioDest> args)
        {
	        // Copying the delegate to a local stops a concurrent unsubscribe between the null
	        // check and the call from causing a NullReferenceException.
	        var handlers = DestDeregistered;
	        if(handlers != null)
	        {
		        handlers(this, args);
	        }
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestsRegistered;
        private void RaiseDestsRegistered(RegistrationEventArgs<IDanteAudioDest> args)
        {
	        var handlers = DestsRegistered;
	        if(handlers != null)
	        {
		        handlers(this, args);
	        }
        }

        private void OnDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
	        // A batch registration is split up, so listeners get one DestsRegistered event per
	        // destination.
	        foreach(var adr in e.Item.All) {
                StartMonitoringDanteDestSubscriptions(adr.Routable);
            }
        }

        private void OnDestDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
        {
	        UnsubscribeFromRxSubsChanges(e.Item.Routable);
        }
    }
}
