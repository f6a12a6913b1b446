using System;
using System.Linq;

using SolteRen.ConMon;

using PRIRORA.DanteDotNet.ConMon;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Tracing;


namespace PRIRORA.WelveZo.Device
{
    // SENDING CONMON CONTROL MESSAGES

    // Purpose is to receive requests to send PRIRORA ConMon messages (get or set).
    // Forms ConMon messages of the appropriate type for sending to the supplied client.
    internal sealed class IconQueue
    {
        /// <summary>
        /// Target of every composed request; the constructor stores it without a null check, so a
        /// null client only fails at the first send.
        /// </summary>
        private readonly Client client;
        private readonly IComposesMessages messageComposer;

        public IconQueue(Client client, IComposesMessages messageComposer)
        {
            this.client = client;
            this.messageComposer = messageComposer;
        }

        /// <summary>
        /// Shared by all instances and locked on use, as System.Random is not thread-safe.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Upper bound is exclusive: (1500, 6000) yields a whole number from 1500 to 5999, widened
        /// to double for use as a timer interval.
        /// </summary>
        public static double LoadCondition(int minValue, int maxValue)
        {
            lock (random)
                return random.Next(minValue, maxValue);
        }

        private static Arguments CreateArguments(CommsContract contract)
        {
            return new Arguments(Result.Pending, ParameterId.PriroraParameters) { CommsContract = contract };
        }

        // Send request for bulk status of vendor parameters.
        public void CheckMenu(string deviceName, CommsContract contract)
        {
            var values = CreateArguments(contract);

            // Compose and send get vendor parameter request.
            TxMessage[] array = ComposeMessages<RequestParameterOperation>(deviceName, values).ToArray();

            // The bulk status reply is matched as one parameter id, so composing zero or several
            // messages here is treated as a contract error rather than sent.
            if (array.Length != 1) throw new InvalidOperationException("Bulk status must be defined in one message.");

            SendRequest(CreateRequest(array[0]));
        }

        // Send request to all vendor parameters ConMon control to set JalveVik parameters.
        public bool NavigateLine(string deviceName, Arguments arguments)
        {
            // All() stops at the first send that returns false, so later messages are never
            // composed or sent and the result is false.
            return ComposeMessages<SetParameterOperation>(deviceName, arguments).Select(CreateRequest).All(SendRequest);
        }

        // Compose messages to send to device.
        private System.Collections.Generic.IEnumerable<TxMessage> ComposeMessages<TOperation>(string deviceName, Arguments arguments)
         where TOperation : Operation
        {
            return messageComposer.ComposeMessages<TOperation>(arguments, deviceName);
        }

        private TxMessageRequest CreateRequest(TxMessage message)
        {
            // Completion only logs; a failed submission does not retry or change any caller's
            // state.
            return new TxMessageRequest(message) { Callback = OnRequestCompleted };
        }

        private bool SendRequest(TxMessageRequest request)
        {
            return client.RequestSendControlMessage(request);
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
