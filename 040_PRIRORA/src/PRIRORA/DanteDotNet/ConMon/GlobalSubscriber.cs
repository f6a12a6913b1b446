/*
 * Sends global, per channel type, subscribe and unsubscribe requests through a subscriptions
 * handler and reports the outcome as events. Each public request method attaches a response
 * callback and enqueues the handler call as client work. Each callback raises an activated or
 * deactivated event on success, or resends the request until MaxResponseCount responses. Unlike
 * ChannelsSubscriber it does not register as the handler's change handler, and
 * IsGloballySubscribedToChannel asks the handler directly. Dispose clears the events and drops the
 * handler reference.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.ConMon
{
    public sealed class GlobalSubscriber : ClientComponent
    {
        /// <summary>
        /// A failed request is resent only while ResponseCount is below this.
        /// </summary>
        private const uint MaxResponseCount = 10;

        #region Constructors

        /// <summary>
        /// The client goes to the base class; both arguments are asserted, but this class keeps
        /// only the handler.
        /// </summary>
        internal GlobalSubscriber(Client client, ClientSubscriptionsHandler subscriptionsHandler)
            : base(client)
        {
            PriroraAssert.Assert(client != null, "client != null");
            PriroraAssert.Assert(subscriptionsHandler != null, "subscriptionsHandler != null");

            Subscriptions = subscriptionsHandler;
        }

        #endregion Constructors

        #region Private Properties

        private ClientSubscriptionsHandler Subscriptions { get; set; }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Subscriptions is read into a local once, so a Dispose on another thread between the null
        /// check and the call cannot make it null. After Dispose the method returns false.
        /// </summary>
        public bool IsGloballySubscribedToChannel(ChannelType channelType)
        {
            var subs = Subscriptions;

            return subs != null && subs.IsGloballySubscribedOnChannel(channelType);
        }

        public bool GlobalSubscribe(GlobalSubscriptionRequest request)
        {
            PriroraAssert.Assert(request != null);

            request.Callback += ProcessGlobalSubscribeResponse;

            // Initial requests are dropped rather than queued when the client is unavailable; only
            // retries ask to be queued. Returns whether the work was accepted.
            return EnqueueClientRequestWork(
                () => Subscriptions.RequestGlobalSubscribe(request),
                queueIfClientUnavailable: false, workName: "GlobalSubscribe");
        }

        /// <summary>
        /// Nothing is checked before sending, so unsubscribing a channel type that is not
        /// subscribed still sends the request.
        /// </summary>
        public bool GlobalUnsubscribe(GlobalSubscriptionRequest request)
        {
            PriroraAssert.Assert(request != null);

            request.Callback += ProcessGlobalUnsubscribeResponse;

            return EnqueueClientRequestWork(
                () => Subscriptions.RequestGlobalUnsubscribe(request),
                queueIfClientUnavailable: false, workName: "GlobalUnsubscribe");
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// On failure the same request object is reset and resent, keeping this handler attached,
        /// until it has had MaxResponseCount responses.
        /// </summary>
        private void ProcessGlobalSubscribeResponse(GlobalSubscriptionRequest request)
        {
            // Three outcomes. Success raises GlobalSubscriptionActivated with the channel type. A
            // failure with ResponseCount 10 or more is logged as an error and dropped. Any other
            // failure is logged as a warning and resent.
            if (request.WasSuccessful)
            {
                TraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose, 0, "Successfully configured a global subscription ({0})",
                    request.Channel);
                InvokeGlobalSubscriptionActivated(new ChannelTypeEventArgs(request.Channel));
            }
            else if (request.ResponseCount >= MaxResponseCount)
            {
                TraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Error, 0,
                    "Failed to configure a global subscription ({0}) with {1}. Not retrying.", request.Channel,
                    request.ErrorString);
            }
            else
            {
                TraceSource.TraceEvent(
                    System.Diagnostics.TraceEventType.Warning, 0,
                    "Failed to configure a global subscription ({0}) with {1}. Retrying.", request.Channel,
                    request.ErrorString);

                request.ResetForResubmission();
                // The lambda reads Subscriptions when the work runs, not when it is queued.
                EnqueueClientRequestWork(() => Subscriptions.RequestGlobalSubscribe(request),
                    queueIfClientUnavailable: true, workName: "ProcessGlobalSubscribeResponse");
            }
        }

        private void ProcessGlobalUnsubscribeResponse(GlobalSubscriptionRequest request)
        {
            // Success raises GlobalSubscriptionDeactivated with no lookup step, since the event
            // carries only the channel type.
            if (request.WasSuccessful)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "Successfully unmade a global subscription ({0})", request.Channel);
                InvokeGlobalSubscriptionDeactivated(new ChannelTypeEventArgs(request.Channel));
            }
            else if (request.ResponseCount >= MaxResponseCount)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Failed to unmake a global subscription ({0}) with {1}. Not retrying.", request.Channel,
                    request.ErrorString);
            }
            else
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "Failed to unmake a global subscription ({0}) with {1}. Retrying.", request.Channel,
                    request.ErrorString);

                // Same retry rule as for subscribing: the same request is reset, resent and queued
                // if the client is down.
                request.ResetForResubmission();
                EnqueueClientRequestWork(() => Subscriptions.RequestGlobalUnsubscribe(request),
                    queueIfClientUnavailable: true, workName: "ProcessGlobalUnsubscribeResponse");
            }
        }
        #endregion Private Methods



        #region Events

        public event EventHandler<ChannelTypeEventArgs> GlobalSubscriptionActivated;
        private void InvokeGlobalSubscriptionActivated(ChannelTypeEventArgs args)
        {
            // The local copy guards against a handler being removed on another thread between the
            // null check and the call.
            var ev = GlobalSubscriptionActivated;
            if (ev != null) ev(this, args);
        }

        public event EventHandler<ChannelTypeEventArgs> GlobalSubscriptionDeactivated;
        private void InvokeGlobalSubscriptionDeactivated(ChannelTypeEventArgs args)
        {
            var ev = GlobalSubscriptionDeactivated;
            if (ev != null) ev(this, args);
        }

        #endregion Events

        #region Overrides

        /// <summary>
        /// Unlike ChannelsSubscriber there is no ChangeHandler to undo; base.Dispose runs in
        /// finally either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    GlobalSubscriptionActivated = null;
                    GlobalSubscriptionDeactivated = null;
                    // From here on, IsGloballySubscribedToChannel returns false.
                    Subscriptions = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion Overrides

    }
}
