/*
 * Output channel counterpart of the input channel, backed by a Dante receive channel. When
 * RoutingChannel is an RxChannel, name set and remove requests go to it, timed-out requests are
 * resent, and its NameChanged event triggers RefreshName. Without an RxChannel both requests
 * return false.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    public abstract class AudioOutputChannel : AudioChannel
    {
        protected AudioOutputChannel(IProvidesChannelDomains domainsProvider) : base(domainsProvider)
        {
        }
        
        public override void RegisterForNameChanges()
        {
            base.RegisterForNameChanges();
            if (RoutingChannel is RxChannel rxChannel)
            {
                rxChannel.NameChanged += OnRoutingChannelNameChanged;
            }
        }
        
        public override void UnregisterForNameChanges()
        {
            if (RoutingChannel is RxChannel rxChannel)
            {
                rxChannel.NameChanged -= OnRoutingChannelNameChanged;
            }
            base.UnregisterForNameChanges();
        }

        /// <summary>
        /// Returns whether the RxChannel accepted the request; success or failure is reported later
        /// through OnSetNameCompleted.
        /// </summary>
        public override bool RequestSetName(string newLabel, Action actionOnFailure)
        {
            if (RoutingChannel is RxChannel rxChannel)
            {
                var applyNameRequest = new SolteRen.Routing.ApplyStringRequest(newLabel) { Callback = OnSetNameCompleted };

                return rxChannel.RequestSetName(applyNameRequest);

                void OnSetNameCompleted(SolteRen.Routing.ApplyStringRequest request)
                {
                    // A timeout resends the same request and keeps its callback; only a failure
                    // that is not a timeout runs actionOnFailure, which restores the previous
                    // name.
                    if (request.TimedOut)
                    {
                        rxChannel.RequestSetName(request);
                    }
                    else if (!request.WasSuccessful)
                    {
                        actionOnFailure?.Invoke();
                    }
                }
            }
            // Returning false tells the AudioChannel handler to restore the old value after its
            // delay.
            return false;
        }

        public override bool RequestRemoveName(Action actionOnFailure)
        {
            if (RoutingChannel is RxChannel rxChannel)
            {
                var removeNameRequest = new SolteRen.BlankRequest { Callback = OnRemoveNameCompleted };

                return rxChannel.RequestRemoveName(removeNameRequest);

                void OnRemoveNameCompleted(SolteRen.BlankRequest request)
                {
                    // Follows the same resend-on-timeout rule as setting a name.
                    if (request.TimedOut)
                    {
                        rxChannel.RequestRemoveName(request);
                    }
                    else if (!request.WasSuccessful)
                    {
                        actionOnFailure?.Invoke();
                    }
                }
            }
            return false;
        }
        
        private void OnRoutingChannelNameChanged(object sender, EventArgs args)
        {
            RefreshName();
        }

        /// <summary>
        /// There is no GenerateDefaultName override here, so the default name stays the channel
        /// Number as invariant-culture text.
        /// </summary>
        protected override string GenerateName()
        {
            if (RoutingChannel is RxChannel rxChannel) return rxChannel.Name;
            return base.GenerateName();
        }
    }
}
