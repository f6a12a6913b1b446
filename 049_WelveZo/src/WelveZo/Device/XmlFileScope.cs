/*
 * Turns vendor operations into ConMon control messages for a named Dante device and hands them to
 * the ConMon client. The injected composer builds the messages from an Arguments object. Each
 * message is wrapped in a request whose callback traces whether it was submitted. Bulk status
 * requests must compose to exactly one message. Status updates send a sequence of messages and
 * report overall success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Composes and sends vendor control messages to Dante&reg; devices.
	/// </summary>
	internal sealed class XmlFileScope
	{
		private readonly IComposesMessages _messageComposer;
		private readonly Client _conMonClient;

		/// <summary>
		/// Constructor.
		/// </summary>
		public XmlFileScope(Client conMonClient, IComposesMessages messageComposer)
		{
			_conMonClient = conMonClient;
			_messageComposer = messageComposer;
		}

		/// <summary>
		/// One shared generator, so delays drawn together still differ; calls from several timer
		/// threads at once are serialised by a lock.
		/// </summary>
		private static readonly Random _random = new Random();
		private static readonly object _randomLock = new object();
		/// <summary>
		/// Random.Next returns a whole number from min up to but not including max, widened to
		/// double. With 1500 and 6000 the result lies between 1500 and 5999.
		/// </summary>
		public static double NextRandomDoubleBetween(int min, int max)
		{
			lock (_randomLock)
				return _random.Next(min, max);
		}

		private static Arguments CreateNameRequestArguments(CommsContract contract)
		{
			// Each request carries the caller's comms contract, so the composer can encode the
			// message for the agreed version.
			var args = new Arguments(Result.Success, 0) { CommsContract = contract };
			return args;
		}

		public void RequestBulkStatus(string deviceName, CommsContract contract)
		{
			var args = CreateNameRequestArguments(contract);

			var messages = ComposeMessages<RequestParameterOperation>(deviceName, args).ToArray();
			// Zero or several composed messages throw rather than sending a partial bulk request.
			if (messages.Length != 1)
				throw new InvalidOperationException("Bulk status must be defined in one message.");
			SendMessage(WrapInRequest(messages[0]));
		}

	    public bool DoStatusRequest(string deviceName, Arguments args)
	    {
	        // All stops at the first send that returns false, so the remaining messages are not
	        // sent. An empty sequence yields true.
	        return ComposeMessages<SetParameterOperation>(deviceName, args)
	            .Select(WrapInRequest)
	            .All(SendMessage);
	    }

        private IEnumerable<TxMessage> ComposeMessages<T>(string deviceName, Arguments args)
            where T : Operation
        {
            return _messageComposer.ComposeMessages<T>(args, deviceName);
        }

        private TxMessageRequest WrapInRequest(TxMessage message)
        {
            // The callback only traces the outcome. Its result does not affect the value returned
            // by the send methods.
            var request = new TxMessageRequest(message)
                          { Callback = Callback };
            return request;
        }

		private bool SendMessage(TxMessageRequest request)
		{
			return _conMonClient.RequestSendControlMessage(request);
		}

		private void Callback(TxMessageRequest request)
		{
			if (request.WasSuccessful)
				Tracing.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
					"DevicesController confirms successful submission of {0} to ConMon client.", request);
			else
				Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0,
					"DevicesController encountered error submitting {0} to ConMon client.", request);
		}
	}
}
