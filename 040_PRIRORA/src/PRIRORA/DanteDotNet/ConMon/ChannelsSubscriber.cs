/*
 * Sends per-channel subscribe and unsubscribe requests through a shared subscriptions handler and
 * turns their responses into events. Subscribe and Unsubscribe attach a response callback to the
 * request and enqueue the handler call as client work, which is not queued if the client is
 * unavailable. The callbacks resend failed requests until MaxResponseCount responses, and on
 * success look up the subscription and raise SubscriptionActivated or SubscriptionDeactivated.
 * Registering as the handler's ChangeHandler makes this object relay each change set as
 * SubscriptionsChanged. Dispose undoes that registration and clears all events.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.ConMon
{
    public sealed class ChannelsSubscriber : ClientComponent, IHandlesClientSubscriptionsChanges
    {
        /// <summary>
        /// A failed request is resent only while ResponseCount is below this.
        /// </summary>
        private const uint MaxResponseCount = 10;

        #region Constructors

        internal ChannelsSubscriber(Client client, ClientSubscriptionsHandler subscriptionsHandler)
            : base(client)
        {
            PriroraAssert.Assert(client != null, "client != null");
            PriroraAssert.Assert(subscriptionsHandler != null, "subscriptionsHandler != null");

            Subscriptions = subscriptionsHandler;
            // From here on the handler delivers its change sets to ProcessChanges; Dispose sets
            // ChangeHandler back to null.
            Subscriptions.ChangeHandler = this;
        }

        #endregion Constructors

        #region Public Properties

        public ushort MaxSubscriptions { get { return Subscriptions.MaxSubscriptions; } }

        /// <summary>
        /// True when the handler's list of all subscriptions holds exactly MaxSubscriptions
        /// entries; Subscribe refuses new requests while this holds.
        /// </summary>
        private bool HaveMaxSubscriptions { get { return Subscriptions.AllSubscriptions.Count == MaxSubscriptions; } }

        private ClientSubscriptionsHandler Subscriptions { get; set; }
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns false without sending anything when the limit is reached. Otherwise it returns
        /// whether EnqueueClientRequestWork accepted the work. The callback is attached before the
        /// work is queued, so it is in place before the request is sent.
        /// </summary>
        public bool Subscribe(SubscriptionRequest request)
        {
            PriroraAssert.Assert(request != null);

            if (HaveMaxSubscriptions)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                       "ChannelsSubscriber.Subscribe({0}): already reached maximum number of subscriptions.",
                                       request);
                return false;
            }

            request.Callback += ProcessSubscribeResponse;

            // queueIfClientUnavailable false means a first request is not held for later when the
            // client is down.
            return EnqueueClientRequestWork(() => Subscriptions.RequestSubscribe(request),
                queueIfClientUnavailable: false, workName: "Subscribe");
        }

        /// <summary>
        /// Unlike Subscribe there is no limit check; the result is likewise whether the work was
        /// accepted.
        /// </summary>
        public bool Unsubscribe(SubscriptionRequest request)
        {
            PriroraAssert.Assert(request != null);

            request.Callback += ProcessUnsubscribeResponse;

            return EnqueueClientRequestWork(() => Subscriptions.RequestUnsubscribe(request),
                queueIfClientUnavailable: false, workName: "Unsubscribe");
        }

        #endregion Public Methods

        #region IHandlesClientSubscriptionsChanges Implementation

        /// <summary>
        /// An explicit interface implementation, so it can be called only through
        /// IHandlesClientSubscriptionsChanges. It passes the handler's current subscriptions on
        /// unchanged inside the event args.
        /// </summary>
        void IHandlesClientSubscriptionsChanges.ProcessChanges(ClientSubscription[] current)
        {
            InvokeSubscriptionsChanged(new ClientSubscriptionsEventArgs(current));
        }
        #endregion IHandlesClientSubscriptionsChanges Implementation

        #region Private Methods

        /// <summary>
        /// A failed reply resends the same request, reset and queued even if the client is down,
        /// until it has had MaxResponseCount responses.
        /// </summary>
        private void ProcessSubscribeResponse(SubscriptionRequest request)
        {
            // Channel and device name form the key used to find the subscription after a
            // successful reply.
            var channel = request.Channel;
            var deviceName = request.DeviceName;

            if (!request.WasSuccessful)
            {
                // A failed reply is retried while ResponseCount is 0 to 9. At 10 or more it is
                // logged as an error and dropped.
                if (request.ResponseCount >= MaxResponseCount)
                {
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                           "ChannelsSubscriber.ProcessSubscribeResponse({0}): request was unsuccessful: {1}. Not retrying.",
                                           request, request.ErrorString);
                    return;
                }

                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                                       "ChannelsSubscriber.ProcessSubscribeResponse({0}): request was unsuccessful: {1}. Retrying.",
                                       request, request.ErrorString);

                request.ResetForResubmission();
                EnqueueClientRequestWork(() => Subscriptions.RequestSubscribe(request),
                    queueIfClientUnavailable: true, workName: "ProcessSubscribeResponse");
                return;
            }

            // After success the subscription is looked up by channel and device name; if none is
            // found, the error is logged and no event is raised.
            var sub = Subscriptions.GetSubscription(channel, deviceName);
            if (sub == null)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                       "ChannelsSubscriber.ProcessSubscribeResponse({0}): request was successful but subscription could not be retrieved.",
                                       request);
                return;
            }

            // Only a warning: the subscription just made may be the one that fills the limit,
            // after which Subscribe refuses new requests.
            if (HaveMaxSubscriptions)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                                       "ChannelsSubscriber.ProcessSubscribeResponse({0}): maximum number of subscriptions has now been reached.",
                                       request);
            }

            InvokeSubscriptionActivated(new ClientSubscriptionEventArgs(sub));
        }

        /// <summary>
        /// Follows ProcessSubscribeResponse: same retry limit and resend path, but with no limit
        /// check on success, and it raises SubscriptionDeactivated.
        /// </summary>
        private void ProcessUnsubscribeResponse(SubscriptionRequest request)
        {
            var channel = request.Channel;
            var deviceName = request.DeviceName;

            if (!request.WasSuccessful)
            {
                if (request.ResponseCount >= MaxResponseCount)
                {
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                           "ChannelsSubscriber.ProcessUnsubscribeResponse({0}): request was unsuccessful: {1}. Not retrying.",
                                           request, request.ErrorString);
                    return;
                }

                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                                       "ChannelsSubscriber.ProcessUnsubscribeResponse({0}): request was unsuccessful: {1}. Retrying.",
                                       request, request.ErrorString);
                request.ResetForResubmission();
                EnqueueClientRequestWork(() => Subscriptions.RequestUnsubscribe(request),
                    queueIfClientUnavailable: true, workName: "ProcessUnsubscribeResponse");
                return;
            }

            // The subscription is still looked up after a successful unsubscribe; if the handler
            // no longer holds it, the error is logged and SubscriptionDeactivated is not raised.
            var sub = Subscriptions.GetSubscription(channel, deviceName);
            if (sub == null)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                       "ChannelsSubscriber.ProcessUnsubscribeResponse({0}): request was successful but subscription could not be retrieved.",
                                       request);
                return;
            }

            InvokeSubscriptionDeactivated(new ClientSubscriptionEventArgs(sub));
        }
        #endregion Private Methods



        #region Events

        public event EventHandler<ClientSubscriptionEventArgs> SubscriptionActivated;
        private void InvokeSubscriptionActivated(ClientSubscriptionEventArgs args)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the check and the call cannot lead to a null invocation.
            var ev = SubscriptionActivated;
            if (ev != null) ev(this, args);
        }

        public event EventHandler<ClientSubscriptionsEventArgs> SubscriptionsChanged;
        private void InvokeSubscriptionsChanged(ClientSubscriptionsEventArgs args)
        {
            var ev = SubscriptionsChanged;
            if (ev != null) ev(this, args);
        }

        public event EventHandler<ClientSubscriptionEventArgs> SubscriptionDeactivated;
        private void InvokeSubscriptionDeactivated(ClientSubscriptionEventArgs args)
        {
            var ev = SubscriptionDeactivated;
            if (ev != null) ev(this, args);
        }

        #endregion Events

        #region Overrides

        /// <summary>
        /// Clearing the events drops references to subscribers, and nulling ChangeHandler stops the
        /// handler calling back into this object. base.Dispose sits in finally, so it runs even if
        /// this cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    SubscriptionActivated = null;
                    SubscriptionsChanged = null;
                    SubscriptionDeactivated = null;

                    // Once Subscriptions is null, a second Dispose skips this block.
                    if (Subscriptions != null)
                    {
                        Subscriptions.ChangeHandler = null;
                        Subscriptions = null;
                    }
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
