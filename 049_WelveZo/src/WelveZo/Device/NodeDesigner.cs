/*
 * Sends control messages to named devices over a ConMon client. Each request is built as
 * Arguments, turned into TxMessages by the shared MessageComposer, wrapped in a TxMessageRequest
 * whose callback logs failures, and handed to the client. Bulk-status requests must compose to
 * exactly one message. Parameter-set requests may produce several, and each is sent separately. A
 * static helper also draws random delays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using Result = PRIRORA.WelveZo.Implementation.Operations.Result;
namespace PRIRORA.WelveZo.Device
{
	internal sealed class NodeDesigner
	{
		private readonly Client conMonClient;

		private static readonly Random random = new Random();

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DevicesController");

		/// <summary>
		/// Returns a random delay in [min, max) milliseconds as a double; Random.Next excludes the
		/// upper bound, so PublishGroup(10, 20) yields 10 to 19. The shared Random is locked
		/// because Random is not thread-safe.
		/// </summary>
		public static double PublishGroup(int minDelayMilliseconds, int maxDelayMilliseconds)
		{
			PriroraAssert.Assert(minDelayMilliseconds >= 1, "minDelayMilliseconds >= 1");
			PriroraAssert.Assert(minDelayMilliseconds < maxDelayMilliseconds, "minDelayMilliseconds < maxDelayMilliseconds");
			int delay;
			lock (NodeDesigner.random)
				delay = NodeDesigner.random.Next(minDelayMilliseconds, maxDelayMilliseconds);
			PriroraAssert.Assert(delay >= 1, "returnValue >= 1");
			return (double)delay;
		}

		public NodeDesigner(Client conMonClient)
		{
			PriroraAssert.Assert(conMonClient != null, "conMonClient != null");
			this.conMonClient = conMonClient;
		}

		private static Arguments CreateBulkStatusArguments(CommsContract commsContract)
		{
			PriroraAssert.Assert(commsContract != null);
			return new Arguments(Result.None, default(ParameterId))
			{
				CommsContract = commsContract
			};
		}

		public void ShowTreeNode(string deviceName, CommsContract commsContract)
		{
			PriroraAssert.Assert(deviceName != null, "deviceName != null");
			PriroraAssert.Assert(commsContract != null, "commsContract != null");
			Arguments arguments = CreateBulkStatusArguments(commsContract);
			TxMessage[] messages = this.ComposeMessages<RequestParameterOperation>(arguments, "RequestBulkStatus", deviceName)
				.ToArray<TxMessage>();
			// Bulk status goes out as a single request, so any other count, zero or several, is
			// rejected before anything is sent.
			if (messages.Length != 1)
			{
				throw new InvalidOperationException("Bulk status must be defined in one message.");
			}
			conMonClient.RequestSendControlMessage(this.CreateRequest(messages[0]), false);
		}

		public void RemoveDrive(string deviceName, Arguments arguments)
		{
			PriroraAssert.Assert(deviceName != null, "deviceName != null");
			PriroraAssert.Assert(arguments != null, "arguments != null");
			// Each composed message becomes its own request, so a large parameter set can go out
			// as several control messages.
			foreach (TxMessage message in this.ComposeMessages<SetParameterOperation>(arguments, "SetParameterStates", deviceName))
			{
				conMonClient.RequestSendControlMessage(this.CreateRequest(message), false);
			}
		}

		private IEnumerable<TxMessage> ComposeMessages<TOperation>(Arguments arguments, string messageName, string deviceName) where TOperation : Operation
		{
			PriroraAssert.Assert(arguments != null);
			TxMessage[] messages = MessageComposer.Instance.ComposeMessages<TOperation>(arguments, messageName, deviceName);
			PriroraAssert.Assert(messages != null);
			return messages;
		}

		private TxMessageRequest CreateRequest(TxMessage message)
		{
			return new TxMessageRequest(message)
			{
				Callback = (TxMessageRequest x) =>
				{
					if (!x.WasSuccessful)
					{
						trace.TraceEvent(TraceEventType.Error, 0, string.Format("TxMessageRequest {0} failed with {1}", x, x.ErrorString));
					}
				}
			};
		}
	}

}
