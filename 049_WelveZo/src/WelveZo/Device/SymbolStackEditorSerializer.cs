using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Provides serialization for messages for a device.
    /// </summary>
    sealed class SymbolStackEditorSerializer
    {
        #region Construction

        /// <summary>
        /// Constructs a device serializer.
        /// </summary>
        /// <param name="conMonClient">ConMon client; not null or disposed.</param>
        public SymbolStackEditorSerializer(Client conMonClient)
        {
            PriroraAssert.Assert(conMonClient != null, "conMonClient != null");

            m_conMonClient = conMonClient;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Calculates a random delay in milliseconds for retry timers.
        /// </summary>
        /// <param name="minDelayMilliseconds">Minimum delay, &gt;= 1.</param>
        /// <param name="maxDelayMilliseconds">Maximum delay, &gt; <paramref name="minDelayMilliseconds"/>.</param>
        /// <returns>Random delay; &gt;=1 and &lt; <see cref="int.MaxValue"/>.</returns>
        public static double UncheckStream(int minDelayMilliseconds, int maxDelayMilliseconds)
        {
            PriroraAssert.Assert(minDelayMilliseconds >= 1, "minDelayMilliseconds >= 1");
            // Random.Next throws if min exceeds max, and equal bounds would always give min, so
            // the range must be non-empty.
            PriroraAssert.Assert(minDelayMilliseconds < maxDelayMilliseconds, "minDelayMilliseconds < maxDelayMilliseconds");

            // Random.Next excludes the upper bound, so the delay falls in [min, max - 1]; with the
            // device state's 1500 and 6000 that is 1500 to 5999 ms.
            int returnValue;
            lock (m_randomForDelay)
                returnValue = m_randomForDelay.Next(minDelayMilliseconds,
                maxDelayMilliseconds);

            PriroraAssert.Assert(returnValue >= 1, "returnValue >= 1");
            return returnValue;
        }

        /// <summary>
        /// Serializes and sends the request bulk status message.
        /// </summary>
        /// <param name="deviceName">Device name; not null or empty.</param>
        /// <param name="contract">Communcation contract; not null.</param>
        /// <exception cref="InvalidOperationException">If bulk status defined in more than one message.</exception>
        public void GenerateAssembly(string deviceName, CommsContract contract)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(contract != null, "commsContract != null");

            Arguments arguments = CreateArguments(contract);

            TxMessage[] bulkStatus =
                ComposeOperationMessages<RequestParameterOperation>(arguments, "RequestBulkStatus", deviceName).ToArray();

            // The composer may split an operation across several messages; a bulk status request
            // split that way cannot be sent as one request, so anything other than exactly one
            // message is rejected.
            if (bulkStatus.Length != 1)
            {
                throw new InvalidOperationException("Bulk status must be defined in one message.");
            }

            // Sending is asynchronous; failures are only reported through the request callback,
            // which logs them.
            m_conMonClient.RequestSendControlMessage(CreateRequest(bulkStatus[0]),
                false);
        }

        /// <summary>
        /// Serializes a button message to turn on or off or toggle a parameter.
        /// </summary>
        /// <param name="deviceName">Device name; not null or empty.</param>
        /// <param name="arguments">Arguments; not null.</param>
        /// <exception cref="OperationMissingFieldException">If <paramref name="arguments"/> missing a parameter.</exception>
        /// <exception cref="ArgumentException">If arguments otherwise invalid.</exception>
        public void DisconnectPage(string deviceName, Arguments arguments)
        {
            PriroraAssert.Assert(deviceName != null, "deviceName != null");
            PriroraAssert.Assert(arguments != null, "arguments != null");

            // Set-parameter states may span several messages; each is sent as its own request in
            // the order the composer returned them.
            foreach (TxMessage message in ComposeOperationMessages<SetParameterOperation>(arguments, "SetParameterStates", deviceName))
            {
                m_conMonClient.RequestSendControlMessage(CreateRequest(message),
                    false);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds the arguments of a bulk status request for a contract.
        /// </summary>
        /// <param name="contract">Comms contract; not null.</param>
        /// <returns>Arguments; not null.</returns>
        private static Arguments CreateArguments(CommsContract contract)
        {
            PriroraAssert.Assert(contract != null);

            // The status parameter id is what the device state later looks for in incoming
            // collections to detect the bulk status response.
            return new Arguments(Result.Success, ParameterId.Status) {CommsContract = contract};
        }

        /// <summary>
        /// Builds the message(s) for an operation.
        /// </summary>
        /// <typeparam name="TOperation">Operation type.</typeparam>
        /// <param name="operation">Operation arguments; not null.</param>
        /// <param name="operationName">Operation name.</param>
        /// <param name="deviceName">Device name.</param>
        /// <returns>Messages; not null.</returns>
        /// <exception cref="ControlMessageFormatException">If message could not be composed for some reason.</exception>
        /// <exception cref="OperationMissingFieldException">If a required parameter field was missing.</exception>
        /// <exception cref="ArgumentException">If fields otherwise invalid.</exception>
        private IEnumerable<TxMessage> ComposeOperationMessages<TOperation>(
            Arguments operation,
            string operationName,
            string deviceName)
            where TOperation : Operation
        {
            PriroraAssert.Assert(operation != null);

            // Passing true here is the only option used for every operation in this class.
            TxMessage[] messages =
                MessageComposer.Instance.ComposeMessages<TOperation>(operation,
                    operationName,
                    true,
                    deviceName);

            PriroraAssert.Assert(messages != null);
            return messages;
        }

        /// <summary>
        /// Constructs a <see cref="TxMessageRequest"/> directed at our ConMon client for a given <see cref="TxMessage"/>.
        /// </summary>
        /// <param name="message">Tx ConMon message; not null.</param>
        /// <returns>Request; not null.</returns>
        private TxMessageRequest CreateRequest(TxMessage message)
        {
            TxMessageRequest request = new TxMessageRequest(message) {Callback = OnRequestCompleted};
            return request;

            // A local function, so each request carries its own callback; a failed send is logged
            // only and never retried here.
            void OnRequestCompleted(TxMessageRequest txMessageRequest)
            {
                if (!txMessageRequest.WasSuccessful)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        $"TxMessageRequest {txMessageRequest} failed with {txMessageRequest.ResultString}");
                }
            }
        }

        #endregion

        #region Types, constants and fields

        private readonly Client m_conMonClient;
        /// <summary>
        /// One shared Random for all devices, so instances created close together do not get the
        /// same time-based seed and fire their retries in lockstep.
        /// </summary>
        private static readonly Random m_randomForDelay = new Random();
        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("DevicesController");

        #endregion
    }
}
