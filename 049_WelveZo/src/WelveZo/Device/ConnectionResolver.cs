/*
 * Builds control messages for a named device, wraps each one in a TxMessageRequest and hands it to
 * conMonClient for sending, logging the outcome when the request completes. Each public send path
 * goes through ComposeMessages, then CreateRequest, then SendRequest. CloseStub sends one
 * communications-status request built from a CommsContract and throws unless the composer yields
 * exactly one message. QuoteOptions sends set-parameter messages and reports whether every send
 * was accepted. LoadActivity is a separate static helper that draws a random integer from a Random
 * shared across all instances.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using PRIRORA.DanteDotNet.ConMon;
    using SolteRen.ConMon;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.UtilsLib;

    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.WelveZo.Implementation.Tracing;

    /// <summary>
    /// Implements actions to be taken to create state dependencies in devices.
    /// </summary>
    internal sealed class ConnectionResolver
    {
        /// <summary>
        /// Turns Arguments into the TxMessage sequence for a given operation type and device name.
        /// </summary>
        private readonly IComposesMessages messageComposer;
        /// <summary>
        /// Shared by every instance and thread; System.Random is not thread-safe, so LoadActivity
        /// locks on it around each draw.
        /// </summary>
        private static readonly Random random = new Random();
	    private readonly Client conMonClient;

        public ConnectionResolver(
            Client conMonClient,
            IComposesMessages messageComposer)
        {
	        PriroraAssert.Assert(conMonClient != null, "conMonClient != null");
            PriroraAssert.Assert(messageComposer != null, "messageComposer != null");

	        this.conMonClient = conMonClient;
            this.messageComposer = messageComposer;
        }

        /// <summary>
        /// Generates a double value between the specified minimum and maximum delay milliseconds.
        /// </summary>
        /// <param name="minDelayMilliseconds">The minimum delay in milliseoncds.</param>
        /// <param name="maxDelayMilliseconds">The maximum delay in milliseconds.</param>
        /// <returns>
        /// The generated double value.
        /// </returns>
        public static double LoadActivity(int minDelayMilliseconds, int maxDelayMilliseconds)
        {
            // The upper bound of Random.Next is exclusive, so a call with (100, 500) returns a
            // whole number from 100 to 499, converted to double.
            PriroraAssert.Assert(minDelayMilliseconds >= 1, "minDelayMilliseconds >= 1");
            PriroraAssert.Assert(minDelayMilliseconds < maxDelayMilliseconds, "minDelayMilliseconds < maxDelayMilliseconds");

            int retVal;
            // The lock serialises access to the shared Random so concurrent callers cannot corrupt
            // its internal state.
            lock (random)
                retVal = random.Next(minDelayMilliseconds, maxDelayMilliseconds);
            // This holds whenever the preconditions hold, because the result is never below
            // minDelayMilliseconds, which is at least 1.
            PriroraAssert.Assert(retVal >= 1, "retVal >= 1");
            return retVal;
        }

        /// <summary>
        /// Requests the communications status of the device.
        /// </summary>
        /// <param name="deviceName">The device to which the request is sent.</param>
        /// <param name="commsContract">The communications contract.</param>
        public void CloseStub(string deviceName, CommsContract commsContract)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(commsContract != null, "commsContract != null");

            var arguments = CreateCommsStatusArguments(commsContract);

            // ToArray forces the composer's sequence to run once, so its count can be checked
            // before anything is sent.
            var messages = this.ComposeMessages<RequestParameterOperation>(deviceName, arguments).ToArray();
            if (messages.Length != 1)
            {
                throw new InvalidOperationException("Bulk status must be defined in one message.");
            }

            // The boolean from SendRequest is discarded here; the outcome is only reported through
            // OnRequestCompleted's trace.
            this.SendRequest(this.CreateRequest(messages[0]));
        }

        public bool QuoteOptions(string deviceName, Arguments arguments)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(arguments != null, "arguments != null");

            // The pipeline is lazy, and All stops at the first send that returns false, so later
            // messages are never wrapped or sent. An empty message sequence returns true without
            // sending anything.
            return this.ComposeMessages<SetParameterOperation>(deviceName, arguments).Select(this.CreateRequest).All(this.SendRequest);
        }

	    private static Arguments CreateCommsStatusArguments(CommsContract commsContract)
        {
            PriroraAssert.Assert(commsContract != null);

            // The request is keyed only by the RequestCommsStatus result and a parameter id cast
            // from zero; the contract rides along on the Arguments.
            return new Arguments(Result.RequestCommsStatus, (ParameterId)0)
                    {
                        CommsContract = commsContract
                    };
        }

        private System.Collections.Generic.IEnumerable<TxMessage> ComposeMessages<TOperation>(string deviceName, Arguments arguments)
            where TOperation : Operation
        {
            PriroraAssert.Assert(arguments != null);

            var retVal = this.messageComposer.ComposeMessages<TOperation>(arguments, deviceName);
            // Callers enumerate the result directly, so a null sequence would only surface later
            // as an exception.
            PriroraAssert.Assert(retVal != null);
            return retVal;
        }

        private TxMessageRequest CreateRequest(TxMessage message)
        {
            PriroraAssert.Assert(message != null);

            // Each request gets the same completion callback, which only traces; no retry or state
            // change follows a failure.
            return new TxMessageRequest(message)
                   {
                       Callback = OnRequestCompleted
                   };
        }

        private bool SendRequest(TxMessageRequest request)
        {
            PriroraAssert.Assert(request != null);

            // The client's boolean acceptance result flows back to QuoteOptions through All.
            return conMonClient.RequestSendControlMessage(request);
        }

        private void OnRequestCompleted(TxMessageRequest request)
        {
            if (request.WasSuccessful)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "DevicesController confirms successful submission of {0} to ConMon client.", request);
            }
            else
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DevicesController encountered error submitting {0} to ConMon client.", request);
            }
        }
    }
}
