/*
 * Keeps track of which control-message and monitoring-message registrations a client currently
 * holds, and sends requests through the Client to change them. Each request carries a callback,
 * and local state (the control flag or a per-direction channel list) changes only when a response
 * reports success. A failed response is resubmitted until its response count reaches the limit.
 * RemakeRegistrations sends every held registration again as an "on" request. Each channel list is
 * guarded by locking the list itself, and readers get a copied array.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet.ConMon
{
    public sealed class ChannelRegistrar
    {
        /// <summary>
        /// A failed request is resubmitted while ResponseCount is below this value. For example, a
        /// count of 9 is resubmitted, while a count of 10 is logged as an error and dropped.
        /// </summary>
        const uint maxResubmissions = 10;
        static readonly SeverityTraceSource TS = new SeverityTraceSource("ChannelRegistrar", SourceLevels.Information);
        Client Client { get { return client; } }
        readonly Client client;
        /// <summary>
        /// Set only by the control callback on success, so it holds confirmed state rather than the
        /// value of a pending request.
        /// </summary>
        bool receivingControlMessages;

        public bool ReceivingControlMessages
        {
            get { return receivingControlMessages; }
            private set { receivingControlMessages = value; }
        }

        /// <summary>
        /// Holds one list each for RX and TX, built once. The dictionary itself is never modified
        /// afterwards, so only the lists need locking. Each list holds channel types confirmed as
        /// registered.
        /// </summary>
        readonly Dictionary<ChannelDirection, List<ChannelType>> registrationsByDirection = new[] {
            ChannelDirection.RX,
            ChannelDirection.TX,
        } .ToDictionary(direction => direction, direction => new List<ChannelType>() );

        public ChannelType[] InboundMonitoringChannels
        {
            get
            {
                var registrations = GetRegistrations(ChannelDirection.RX);
                lock (registrations)
                {
                    // The copy is taken under the lock, so the caller's array is not affected by
                    // later callback updates.
                    return registrations.ToArray();
                }
            }
        }

        public ChannelType[] OutboundMonitoringChannels
        {
            get
            {
                var registrations = GetRegistrations( ChannelDirection.TX );
                lock( registrations )
                {
                    return registrations.ToArray();
                }
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for any direction other than RX or
        /// TX.
        /// </summary>
        List<ChannelType> GetRegistrations(ChannelDirection direction)
        {
            return registrationsByDirection[direction];
        }

        internal ChannelRegistrar( Client client )
        {
            this.client = client;
        }

        public void RequestReceiveControlMessages(ValueRequest<bool> request)
        {
            TS.TraceEvent(TraceEventType.Verbose, 0, "RequestReceiveControlMessages({0})", request);
            // This compares against the confirmed flag only. Because the flag changes later in the
            // callback, two requests for the same value sent before any response both pass this
            // check.
            if (request.Value == ReceivingControlMessages) { TS.TraceEvent(TraceEventType.Warning, 0, "{0} is already configured to receive control messages.", Client.Name); return; }
            request.Callback += ReceiveControlMessagesRequestCallback;
            // The callbacks pass true here when they resubmit a failed request.
            Client.RequestRegisterForControlMessages(request, false);
        }
        /// <summary>
        /// Submits the request; false when it was ignored because the channel is already in the
        /// asked state.
        /// </summary>
        public bool RequestReceiveMonitoringMessages(MonitoringMessageRequest request)
        {
            TS.TraceEvent(TraceEventType.Verbose, 0, "RequestReceiveMonitoringMessages({0})", request);
            var direction = request.Direction;
            var registrations = GetRegistrations( direction );

            // The lock covers only the membership check. The list is updated in the callback, so a
            // channel counts as registered only after a successful response.
            lock( registrations )
            {
                var channel = request.Channel;

                if( request.Status )
                {
                    if( registrations.Contains( channel ) )
                    {
                        TS.TraceEvent( TraceEventType.Warning, 0, "Already configured to receive {0} monitoring messages on the {1} channel.", direction, channel );
                        return false;
                    }
                }
                else
                {
                    if( !registrations.Contains( channel ) )
                    {
                        TS.TraceEvent( TraceEventType.Warning, 0, "Not configured to receive {0} monitoring messages on the {1} channel.", direction, channel );
                        return false;
                    }
                }
            }

            // The callback is attached before submission so the response reaches this class.
            request.Callback += ReceiveMonitoringMessagesRequestCallback;
            Client.RequestRegisterForMonitoringMessages(request, false);
            return true;
        }
        internal void RemakeRegistrations()
        {
            TS.TraceEvent(TraceEventType.Verbose, 0, "RemakeRegistrations");

            // The control registration is sent again only if it is confirmed on. An off state
            // needs no request.
            if( ReceivingControlMessages )
            {
                var request = new ValueRequest<bool>( true );
                request.Callback += ReceiveControlMessagesRequestCallback;

                Client.RequestRegisterForControlMessages( request, false );
            }

            foreach( var pair in registrationsByDirection )
            {
                var registrations = pair.Value;
                // The lock keeps callbacks from changing the list while it is being enumerated.
                lock( registrations )
                {
                    foreach( var channelType in registrations )
                    {
                        // Each held channel gets a new request with status true. On success, the
                        // callback finds the channel already present and adds nothing.
                        var request = new MonitoringMessageRequest( channelType, pair.Key, true );
                        request.Callback += ReceiveMonitoringMessagesRequestCallback;

                        Client.RequestRegisterForMonitoringMessages( request, false );
                    }
                }
            }
        }

        void ReceiveControlMessagesRequestCallback(ValueRequest<bool> request)
        {
            if (request.WasSuccessful)
            {
                TS.TraceEvent(TraceEventType.Verbose, 0, "Successfully registered for control messages ({0})", request.Value);
                // The flag takes the requested value, so a successful request for false turns it
                // off.
                ReceivingControlMessages = request.Value;
            }
            else if (request.ResponseCount < maxResubmissions)
            {
                TS.TraceEvent(TraceEventType.Warning, 0, "ReceiveControlMessagesRequestCallback({0}): request failed ({1}), resubmitting ({2})", request.Value, request.ResultString, request.ResponseCount );
                // The same request object is sent again, so no callback is added here.
                request.ResetForResubmission();
                Client.RequestRegisterForControlMessages(request, true);
            }
            else
            {
                TS.TraceEvent(TraceEventType.Error, 0, "ReceiveControlMessagesRequestCallback({0}): request failed ({1}), not resubmitting ({2})", request.Value, request.ResultString, request.ResponseCount );
            }
        }
        void ReceiveMonitoringMessagesRequestCallback(MonitoringMessageRequest request)
        {
            if (request.WasSuccessful)
            {
                TS.TraceEvent(TraceEventType.Verbose, 0, "Successfully registered for monitoring messages ({0} {1} {2})", request.Channel, request.Direction, request.Status );

                var registrations = GetRegistrations(request.Direction);
                lock (registrations)
                {
                    if (request.Status)
                    {
                        // The Contains check keeps the list free of duplicates when a registration
                        // is repeated or sent again by RemakeRegistrations.
                        if (!registrations.Contains(request.Channel))
                        { registrations.Add(request.Channel); }
                    }
                    else
                    {
                        // Removing a channel that is not in the list has no effect.
                        registrations.Remove(request.Channel);
                    }
                }
            }
            else if (request.ResponseCount < maxResubmissions)
            {
                TS.TraceEvent(TraceEventType.Warning, 0, "ReceiveMonitoringMessagesRequestCallback({0} {1} {2}): request failed ({3}), resubmitting ({4})", request.Channel, request.Direction, request.Status, request.ResultString, request.ResponseCount );
                request.ResetForResubmission();
                Client.RequestRegisterForMonitoringMessages(request, true);
            }
            else
            {
                // Once the limit is reached, the local registration lists keep their previous
                // contents.
                TS.TraceEvent(TraceEventType.Error, 0, "ReceiveMonitoringMessagesRequestCallback({0} {1} {2}): request failed ({3}), not resubmitting ({4})", request.Channel, request.Direction, request.Status, request.ResultString, request.ResponseCount );
            }
        }
    }
}
