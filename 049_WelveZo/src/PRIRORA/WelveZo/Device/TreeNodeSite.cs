namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteDotNet.ConMon;
    using SolteRen.ConMon;
    using WelveZo.Implementation;
    using PRIRORA.UtilsLib;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.WelveZo.Implementation.Tracing;

    using TraceEventType = System.Diagnostics.TraceEventType;

    /// <summary>
    /// Encapsulates sending requests from DevicesController to PRIRORA ConMon client in ConMon context.
    /// Callbacks for the send request methods are implemented internally
    /// and make use of stateless requests and responses, therefore all each send call
    /// should have everything it needs to complete its work and terminate.
    /// </summary>
    internal sealed class TreeNodeSite
    {
        /// <summary>
        /// Shared across all instances and locked on use, as a System.Random instance is not
        /// thread-safe.
        /// </summary>
        private static readonly Random randomizer = new Random();
        private readonly Client conMonClient;
        private readonly IComposesMessages messageComposer;

        public TreeNodeSite(Client conMonClient, IComposesMessages messageComposer)
        {
            PriroraAssert.Assert(conMonClient != null, "conMonClient != null");
            PriroraAssert.Assert(messageComposer != null, "messageComposer != null");

            this.conMonClient = conMonClient;
            this.messageComposer = messageComposer;
        }

        /// <summary>
        /// Generates a random number between the specified range.
        /// </summary>
        /// <param name="minDelayMilliseconds">Desired minimum time in milliseconds (inclusive).</param>
        /// <param name="maxDelayMilliseconds">Desired maximum time in milliseconds.</param>
        /// <returns>A random value between minDelayMilliseconds (inclusive) and maxDelayMilliseconds.</returns>
        public static double CopyResource(int minDelayMilliseconds, int maxDelayMilliseconds)
        {
            // The lower bound must be at least 1 ms, because a System.Timers.Timer interval has to
            // be positive.
            PriroraAssert.Assert(minDelayMilliseconds >= 1, "minDelayMilliseconds >= 1");
            PriroraAssert.Assert(minDelayMilliseconds < maxDelayMilliseconds, "minDelayMilliseconds < maxDelayMilliseconds");

            // The upper bound is exclusive. For example, 1500 and 6000 give a whole number from
            // 1500 to 5999.
            int result;
            lock (randomizer)
                result = randomizer.Next(minDelayMilliseconds, maxDelayMilliseconds);
            // Holds whenever the first assertion holds, since the result is never below the
            // minimum.
            PriroraAssert.Assert(result >= 1, "retVal >= 1");

            return result;
        }

        /// <summary>
        /// Sends a new request for a bulk status of this device.
        /// </summary>
        /// <param name="deviceName">Name of device, applicable for a network.</param>
        public void ExtractComponent(string deviceName, CommsContract commsContract)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(commsContract != null, "commsContract != null");

            Arguments arguments = ComposeBulkStatusArguments(commsContract);
            TxMessage[] txMessages = this.ComposeMessages<RequestParameterOperation>(deviceName, arguments).ToArray();
            // The bulk status request must fit in exactly one message; if the composer splits it,
            // the request is rejected rather than partly sent.
            if (txMessages.Length != 1)
            {
                throw new InvalidOperationException("Bulk status must be defined in one message.");
            }

            this.RequestSend(CreateRequest(txMessages[0]));
        }

        private static Arguments ComposeBulkStatusArguments(CommsContract commsContract)
        {
            PriroraAssert.Assert(commsContract != null);

            // The default parameter id identifies a bulk status; incoming states carrying that id
            // are what mark the device valid.
            return new Arguments(Result.AutomaticSubscriptionStatusReport, default(ParameterId))
            {
                CommsContract = commsContract,
            };
        }

        /// <summary>
        /// Sends a request to disable or enable subscription reports.
        /// </summary>
        /// <param name="deviceName">Name of device, applicable for a network.</param>
        /// <param name="arguments">Arguments used to compose the request.</param>
        /// <returns>True if request was queued for sending, otherwise False.</returns>
        public bool ListProcess(string deviceName, Arguments arguments)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(arguments != null, "arguments != null");

            TxMessageRequest[] requests =
                this.ComposeMessages<SetParameterOperation>(deviceName, arguments)
                    .Select(message => CreateRequest(message))
                    .ToArray();
            // All stops at the first request the client refuses, so later messages are never
            // queued and a false result can mean a partial send.
            return requests.All(this.RequestSend);
        }

        private IEnumerable<TxMessage> ComposeMessages<TOperation>(string deviceName, Arguments arguments)
            where TOperation : Operation
        {
            PriroraAssert.Assert(arguments != null);

            TxMessage[] txMessages = this.messageComposer.ComposeMessages<TOperation>(arguments, deviceName);
            PriroraAssert.Assert(txMessages != null);
            return txMessages;
        }

        private TxMessageRequest CreateRequest(TxMessage message)
        {
            PriroraAssert.Assert(message != null);

            // Completion is only traced; the outcome does not feed back into validation state.
            var request = new TxMessageRequest(message) { Callback = this.OnRequestCompleted, };
            return request;
        }

        /// <summary>
        /// Sends a new bulk status request for the device.
        /// </summary>
        /// <param name="request">Request containing the corresponding DevicesController generated message.</param>
        /// <returns>True if request was queued for sending, otherwise False.</returns>
        private bool RequestSend(TxMessageRequest request)
        {
            PriroraAssert.Assert(request != null);

            // True means the request was queued, not that the device has answered.
            return this.conMonClient.RequestSendControlMessage(request);
        }

        private void OnRequestCompleted(TxMessageRequest request)
        {
            if (request.WasSuccessful)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DevicesController confirms successful submission of {0} to ConMon client.", request);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "DevicesController encountered error submitting {0} to ConMon client.", request);
            }
        }
    }
}
