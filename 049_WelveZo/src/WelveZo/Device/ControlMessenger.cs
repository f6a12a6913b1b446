/*
 * Turns parameter arguments into control messages through the message composer and hands them to
 * the ConMon client as requests, each with a completion callback that only writes a trace event. A
 * bulk status request must compose to exactly one message. Parameter sets are sent one by one
 * until a send is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.ConMon;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using Tracing = PRIRORA.WelveZo.Implementation.Tracing;

namespace PRIRORA.WelveZo.Device
{
	internal sealed class ControlMessenger
	{
		#region Instance Fields

		private readonly Client client;
		private readonly IComposesMessages messageComposer;
		
		#endregion

		#region Constructors and Destructors

		public ControlMessenger(Client client, IComposesMessages messageComposer)
		{
			this.client = client;
			this.messageComposer = messageComposer;
		}
		
		#endregion
		
		#region Static Fields

		private static readonly Random random = new Random();
		
		#endregion
		
		#region Methods

		/// <summary>
		/// Random is not thread-safe, so the shared instance is locked. The upper bound is
		/// exclusive: (1, 4) yields 1, 2 or 3, returned as a double.
		/// </summary>
		public static double GetRandomBetween(int minValue, int maxValue)
		{
			lock (random)
				return random.Next(minValue, maxValue);
		}

		private static Arguments CreateStatusArguments(CommsContract commsContract)
		{
			// Status requests use RESULT_SETTING with parameter id 0 and carry the comms contract.
			var arguments = new Arguments(Result.RESULT_SETTING, (ParameterId)0) {CommsContract = commsContract};
			return arguments;
		}

		public void RequestBulkStatus(string target, CommsContract commsContract)
		{
			Arguments arguments = CreateStatusArguments(commsContract);
			TxMessage[] messages =
				(from message in this.ComposeMessages<RequestParameterOperation>(target, arguments) select message)
					.ToArray();
			// Any count other than one composed message throws before anything is sent.
			if (messages.Length != 1)
			{
				throw new InvalidOperationException("Bulk status must be defined in one message.");
			}
			this.Send(this.CreateRequest(messages[0]));
		}

		public bool SetParameters(string target, Arguments arguments)
		{
			// All stops at the first Send that returns false, and because Select is lazy, later
			// messages are not even wrapped in requests. Zero composed messages gives true.
			return this.ComposeMessages<SetParameterOperation>(target, arguments)
				.Select(CreateRequest).All(Send);
		}

		private IEnumerable<TxMessage> ComposeMessages<TOperation>(string target, Arguments arguments)
			where TOperation : Operation
		{
			return this.messageComposer.ComposeMessages<TOperation>(arguments, target);
		}

		private TxMessageRequest CreateRequest(TxMessage message)
		{
			var request = new TxMessageRequest(message);
			request.Callback = this.OnRequestCompleted;
			return request;
		}

		private bool Send(TxMessageRequest request)
		{
			return this.client.RequestSendControlMessage(request);
		}

		/// <summary>
		/// Runs when the client completes a request; the outcome reaches only the trace, never the
		/// caller of SetParameters or RequestBulkStatus.
		/// </summary>
		private void OnRequestCompleted(TxMessageRequest request)
		{
			if (request.WasSuccessful)
			{
				Tracing.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
				                            "DevicesController confirms successful submission of {0} to ConMon client.",
				                            request);
			}
			else
			{
				Tracing.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
				                            "DevicesController encountered error submitting {0} to ConMon client.",
				                            request);
			}
		}
		
		#endregion
	}
}
