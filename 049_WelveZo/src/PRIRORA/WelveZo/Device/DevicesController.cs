/*
 * Turns device parameter requests into composed control messages and hands them to a ConMon client
 * for sending. Both public send methods build messages through the shared MessageComposer. Each
 * message is wrapped in a TxMessageRequest whose callback traces only failures, then passed to the
 * client. A static helper also yields random request delays from one shared, locked Random.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using Result = PRIRORA.WelveZo.Implementation.Operations.Result;

namespace PRIRORA.WelveZo.Device
{
    public sealed class DevicesController
    {
        /// <summary>
        /// One shared Random for all controllers. System.Random is not thread-safe, so calls are
        /// serialised by a lock.
        /// </summary>
        private static readonly Random random = new Random();
        private static readonly object randomLock = new object();

        private readonly Client client;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DevicesController");

        public DevicesController(Client conMonClient)
        {
            PriroraAssert.Assert(conMonClient != null, "conMonClient != null");
            client = conMonClient;
        }

        /// <summary>
        /// Returns a whole number from minDelayMilliseconds up to, but not including,
        /// maxDelayMilliseconds, because Random.Next excludes its upper bound. For 100 and 200 the
        /// result lies between 100 and 199. The minimum of 1 keeps every delay positive.
        /// </summary>
        public static double GenerateRandomisedRequestDelayMilliseconds(int minDelayMilliseconds, int maxDelayMilliseconds)
        {
            PriroraAssert.Assert(minDelayMilliseconds >= 1, "minDelayMilliseconds >= 1");
            PriroraAssert.Assert(minDelayMilliseconds < maxDelayMilliseconds, "minDelayMilliseconds < maxDelayMilliseconds");
            int next;
            lock (randomLock)
                next = random.Next(minDelayMilliseconds, maxDelayMilliseconds);
            PriroraAssert.Assert(next >= 1, "returnValue >= 1");
            return next;
        }

        private static Arguments BuildArguments(CommsContract commsContract)
        {
            PriroraAssert.Assert(commsContract != null);
            // Builds Get arguments that carry the caller's contract into message composition.
            return new Arguments(Result.Get, 0){CommsContract = commsContract};
        }

        public void RequestBulkStatus(string deviceName, CommsContract commsContract)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(commsContract != null, "commsContract != null");
            var args = BuildArguments(commsContract);
            var messages = ComposeMessages<RequestParameterOperation>(args, "RequestBulkStatus", deviceName).ToArray();
            // Composition must yield exactly one message. Zero or several messages throw before
            // anything is sent, so no partial request reaches the client.
            if (messages.Length != 1)
                throw new InvalidOperationException("Bulk status must be defined in one message.");
            client.RequestSendControlMessage(CreateRequest(messages[0]), false);
        }

        public void SetParameterStates(string deviceName, Arguments arguments)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(arguments != null, "arguments != null");
            // One set of arguments may compose into several messages; each is wrapped with the
            // completion callback and sent in the order the composer returned them.
            foreach (var txMessageRequest in ComposeMessages<SetParameterOperation>(arguments, "SetParameterStates", deviceName).Select(txMessage => CreateRequest(txMessage)))
            {
                client.RequestSendControlMessage(txMessageRequest, false);
            }
        }

        private IEnumerable<TxMessage> ComposeMessages<TOperation>(Arguments arguments, string operationName, string deviceName) where TOperation : Operation
        {
            PriroraAssert.Assert(arguments != null);
            var txMessages = MessageComposer.Instance.ComposeMessages<TOperation>(arguments, operationName, true, deviceName);
            // Callers enumerate the result directly, so a null sequence is caught here rather than
            // inside their loops.
            PriroraAssert.Assert(txMessages != null);
            return txMessages;
        }

        private TxMessageRequest CreateRequest(TxMessage txMessage)
        {
            return new TxMessageRequest(txMessage) {Callback = OnRequestCompleted};
        }

        private static void OnRequestCompleted(TxMessageRequest request)
        {
            // Successful requests are silent; only failures are traced, together with the request
            // and its result text.
            if (!request.WasSuccessful)
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("TxMessageRequest {0} failed with {1}", request, request.ResultString));
        }
    }
}
