/*
 * Input channel whose name is kept on a Dante transmit channel. When RoutingChannel is a
 * TxChannel, name edits are sent to it as asynchronous requests, and its NameChanged event
 * triggers RefreshName. With any other routing channel both requests return false, and the name
 * falls back to the base default and an empty name.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.IODevice.Construction;
using LocalChannel = SolteRen.Routing.Channel;

namespace PRIRORA.TempestDante.IODevice
{
    public abstract class AudioInputChannel : AudioChannel
    {
        protected AudioInputChannel(IProvidesChannelDomains domainsProvider) : base(domainsProvider)
        {
        }
        
        public override void RegisterForNameChanges()
        {
            base.RegisterForNameChanges();
            if(RoutingChannel is TxChannel txChannel)
            {
                txChannel.NameChanged += OnRoutingChannelNameChanged;
            }
        }

        /// <summary>
        /// Unsubscribes in the reverse order of RegisterForNameChanges.
        /// </summary>
        public override void UnregisterForNameChanges()
        {
            if (RoutingChannel is TxChannel txChannel)
            {
                txChannel.NameChanged -= OnRoutingChannelNameChanged;
            }
            base.UnregisterForNameChanges();
        }

        /// <summary>
        /// Returns whether the TxChannel accepted the request; the outcome arrives later in
        /// OnSetNameCompleted.
        /// </summary>
        public override bool RequestSetName(string newLabel, Action actionOnFailure)
        {
            if (RoutingChannel is TxChannel txChannel)
            {
                var applyNameRequest = new SolteRen.Routing.ApplyStringRequest(newLabel) { Callback = OnSetNameCompleted };
                return txChannel.RequestSetName(applyNameRequest);

                void OnSetNameCompleted(SolteRen.Routing.ApplyStringRequest request)
                {
                    // A timed-out request is resent as the same object with the same callback, so
                    // it repeats until it gets a result that is not a timeout; only an
                    // unsuccessful result that is not a timeout calls actionOnFailure.
                    if (request.TimedOut)
                    {
                        txChannel.RequestSetName(request);
                    }
                    else if (!request.WasSuccessful)
                    {
                        actionOnFailure?.Invoke();
                    }
                }
            }
            // Returning false makes the AudioChannel handler restore the old name after its delay.
            return false;
        }

        public override bool RequestRemoveName(Action actionOnFailure)
        {
            if (RoutingChannel is TxChannel txChannel)
            {
                var removeNameRequest = new SolteRen.BlankRequest { Callback = OnRemoveNameCompleted };

                return txChannel.RequestRemoveName(removeNameRequest);

                void OnRemoveNameCompleted(SolteRen.BlankRequest request)
                {
                    // Follows the same resend and failure rules as setting a name.
                    if (request.TimedOut)
                    {
                        txChannel.RequestRemoveName(request);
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

        protected override string GenerateDefaultName()
        {
            // Uses the transmit channel's default name with "(Compensated)" shortened, e.g. "Mic 1
            // (Compensated)" becomes "Mic 1 (Comp)"; Replace changes every occurrence.
            if (RoutingChannel is TxChannel txChannel) return txChannel.DefaultName.Replace("(Compensated)", "(Comp)");
            return base.GenerateDefaultName();
        }

        protected override string GenerateName()
        {
            if (RoutingChannel is TxChannel txChannel) return txChannel.Name;
            return base.GenerateName();
        }
    }
}
