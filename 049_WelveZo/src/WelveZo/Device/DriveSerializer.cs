/*
 * Turns parameter arguments into control messages for a named device and hands them to the ConMon
 * client for sending. It also supplies the random delay that NodeSite uses to space its bulk
 * status requests. OpenIcon builds bulk status arguments (Result.GetValue with ParameterId.None)
 * and requires the composer to produce exactly one message. GenerateToolbar sends every message
 * composed for a parameter-setting request. Both pass each message through CreateRequest, whose
 * callback traces an error for any request that reports failure.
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
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ParameterId = PRIRORA.WelveZo.ParameterId;

namespace PRIRORA.WelveZo.Device
{
    internal sealed class DriveSerializer
    {
        public DriveSerializer([NotNull] Client conMonClient)
        {
            PriroraAssert.Assert(conMonClient != null, "conMonClient != null");
            this.conMonClient = conMonClient;
        }

        [NotNull] private readonly Client conMonClient;
        /// <summary>
        /// Shared by every instance and by timer threads; System.Random is not thread-safe, so
        /// AttachDialog locks it before drawing a number.
        /// </summary>
        [NotNull] private static readonly Random random = new Random();
        [NotNull] private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DevicesController");

        /// <summary>
        /// Returns a random delay in milliseconds for use as a timer interval. Random.Next excludes
        /// the upper bound, so arguments 1500 and 6000 yield a whole number from 1500 to 5999,
        /// returned as a double.
        /// </summary>
        public static double AttachDialog(int minDelayMilliseconds, int maxDelayMilliseconds)
        {
            PriroraAssert.Assert(minDelayMilliseconds >= 1, "minDelayMilliseconds >= 1");
            PriroraAssert.Assert(minDelayMilliseconds < maxDelayMilliseconds, "minDelayMilliseconds < maxDelayMilliseconds");

            int returnValue;
            lock (random)
                returnValue = random.Next(minDelayMilliseconds, maxDelayMilliseconds);
            PriroraAssert.Assert(returnValue >= 1, "returnValue >= 1");
            return returnValue;
        }

        [NotNull]
        private static Arguments BuildBulkStatusArguments([NotNull] CommsContract commsContract)
        {
            PriroraAssert.Assert(commsContract != null);
            // ParameterId.None here is the id that NodeSite.EnableLine later treats as the marker
            // of a bulk status reply.
            return new Arguments(Result.GetValue, ParameterId.None) { CommsContract = commsContract };
        }

        public void OpenIcon([NotNull] string deviceName, [NotNull] CommsContract commsContract)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(commsContract != null, "commsContract != null");

            var arguments = BuildBulkStatusArguments(commsContract);

            var txMessages = ComposeMessages<RequestParameterOperation>(arguments, "RequestBulkStatus", deviceName).ToArray();

            // A bulk status request that composes into several messages is rejected with an
            // exception rather than sent in part.
            if (txMessages.Length != 1)
            {
                throw new InvalidOperationException("Bulk status must be defined in one message.");
            }

            conMonClient.RequestSendControlMessage(CreateRequest(txMessages[0]), false);
        }

        public void GenerateToolbar([NotNull] string deviceName, [NotNull] Arguments arguments)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(arguments != null, "arguments != null");

            var txMessages = ComposeMessages<SetParameterOperation>(arguments, "SetParameterStates", deviceName);
            // Messages are queued one by one with no check of their count; a failed send only
            // shows up through the request callback.
            foreach (var txMessage in txMessages)
            {
                conMonClient.RequestSendControlMessage(CreateRequest(txMessage), false);
            }
        }

        [NotNull]
        private IEnumerable<TxMessage> ComposeMessages<TOperation>([NotNull] Arguments arguments, [NotNull] string messageName, [NotNull] string deviceName) where TOperation : Operation
        {
            PriroraAssert.Assert(arguments != null);
            var returnValue = MessageComposer.Instance.ComposeMessages<TOperation>(arguments, messageName, deviceName);
            PriroraAssert.Assert(returnValue != null);
            return returnValue;
        }

        [NotNull]
        private TxMessageRequest CreateRequest([NotNull] TxMessage txMessage)
        {
            // The callback traces an error only when the request reports failure; success is
            // silent and nothing is retried.
            return new TxMessageRequest(txMessage)
                       { Callback = request => { if (!request.WasSuccessful) { traceSource.TraceEvent(TraceEventType.Error, 0, $"TxMessageRequest {request} failed with {request.ErrorString}"); } } };
        }
    }
}
