/*
 * Turns incoming message payloads into decoded instructions. IncreaseAction parses the payload
 * into a header token and a body stream, rejects unsupported protocol versions, then either
 * decodes a single part at once or collects multi-part pieces until the message is complete.
 * Pieces are held in a dictionary keyed by multi-part id, source device, channel type and
 * direction. The class is exported as one shared instance, so every caller uses that dictionary,
 * and it is touched only under its lock. Decoding is handed to the operation that
 * OperationContainer finds for the token's operation code.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
namespace PRIRORA.WelveZo.Implementation
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class ActivityHelper
	{
		private readonly OperationContainer operationContainer;

		/// <summary>
		/// An entry is added with a message's first part and removed in CompleteMultiPart once all
		/// parts have arrived. Access is guarded by locking this dictionary in ProcessMultiPart.
		/// </summary>
		private readonly Dictionary<ClientAttribute, FormTree> multiPartMessages = new Dictionary<ClientAttribute, FormTree>();

		[ImportingConstructor]
		private ActivityHelper(OperationContainer operationContainer)
		{
			this.operationContainer = operationContainer;
		}

		public Instruction LoadActivity(RxMessage rxMessage, ChannelType channelType, ChannelDirection channelDirection)
		{
			return IncreaseAction(rxMessage.Body.Payload, rxMessage.Head.SourceDeviceId, channelType, channelDirection);
		}

		public Instruction IncreaseAction(MessagePayload messagePayload, DeviceId sourceDeviceId, ChannelType channelType, ChannelDirection channelDirection)
		{
			ByteStream byteStream;
			DeploymentToken multiPartMessagingInfo = ClientSite.LoadActivity(messagePayload, out byteStream);
			if (multiPartMessagingInfo == null)
			{
				return null;
			}
			// The version check comes before the stream check, so an unsupported sender gets an
			// UnsupportedProtocolVersion reply even when no body was extracted.
			if (!multiPartMessagingInfo.QuoteOptions)
			{
				byteStream?.Dispose();
				return new Instruction(sourceDeviceId, new Arguments(Result.UnsupportedProtocolVersion));
			}
			if (byteStream == null)
			{
				return null;
			}
			MessagingPartProfile multiPartMessagingHeader = new MessagingPartProfile(multiPartMessagingInfo);
			if (!multiPartMessagingHeader.IsFromMultiPart)
			{
				return DecodeSinglePart(multiPartMessagingInfo, byteStream, sourceDeviceId);
			}
			// The key includes channel type and direction, so the same multi-part id from one
			// device on two channels is assembled as two separate messages.
			return ProcessMultiPart(new ClientAttribute(multiPartMessagingHeader.MultiPartId, sourceDeviceId, channelType, channelDirection), multiPartMessagingInfo, byteStream);
		}

		private Instruction DecodeSinglePart(DeploymentToken multiPartMessagingInfo, ByteStream logContext, DeviceId sourceDeviceId)
		{
			Arguments arguments;
			try
			{
				if (!operationContainer.TryGetOperation(multiPartMessagingInfo.dataInitialized, out var operation))
				{
					return null;
				}
				CommsContract commsContract = new CommsContract(multiPartMessagingInfo.categoryHeader, multiPartMessagingInfo.containerInstance);
				arguments = operation.DecodeByteStream(logContext, commsContract);
			}
			finally
			{
				// Runs on every path, including an unknown operation code or a decode that throws,
				// so the body stream never outlives this call.
				logContext.Dispose();
			}
			if (arguments == null)
			{
				return null;
			}
			return new Instruction(sourceDeviceId, arguments);
		}

		private Instruction ProcessMultiPart(ClientAttribute multiPartMessagingInfo, DeploymentToken multiPartMessagingHeaderAndBody, ByteStream logContext)
		{
			lock (multiPartMessages)
			{
				// Lookup, insert and the completeness check happen under one lock, so two threads
				// delivering the final parts cannot both complete the same message.
				if (!TryAddPart(multiPartMessagingInfo, multiPartMessagingHeaderAndBody, logContext, out var formTree))
				{
					return null;
				}
				if (formTree.RegisterPartitionAndClonePane)
				{
					return CompleteMultiPart(formTree);
				}
			}
			return null;
		}

		private bool TryAddPart(ClientAttribute multiPartMessagingInfo, DeploymentToken multiPartMessagingHeaderAndBody, ByteStream multiPartMessageBody, out FormTree multiPartMessage)
		{
			if (!multiPartMessages.TryGetValue(multiPartMessagingInfo, out multiPartMessage))
			{
				if (!operationContainer.TryGetOperation(multiPartMessagingHeaderAndBody.dataInitialized, out var operation))
				{
					multiPartMessageBody.Dispose();
					return false;
				}
				multiPartMessage = (multiPartMessages[multiPartMessagingInfo] = new FormTree(multiPartMessagingHeaderAndBody.categoryHeader, multiPartMessagingInfo)
				{
					CommsContract = new CommsContract(multiPartMessagingHeaderAndBody.categoryHeader, multiPartMessagingHeaderAndBody.containerInstance),
					OpCode = multiPartMessagingHeaderAndBody.dataInitialized
				});
			}
			multiPartMessage.SaveConfigAndClonePane(multiPartMessagingHeaderAndBody, multiPartMessageBody);
			return true;
		}

		private Instruction CompleteMultiPart(FormTree multiPartMessage)
		{
			// The key should still be present because completion runs under the same lock that
			// added it. A missing entry trips the assert, but decoding still goes on.
			if (!multiPartMessages.Remove(multiPartMessage.ExitSolutionAndClonePane))
			{
				PriroraAssert.Assert(condition: false);
			}
			if (!operationContainer.TryGetOperation(multiPartMessage.OpCode, out var operation))
			{
				return null;
			}
			return multiPartMessage.EnableFileAndClonePane(multiPartMessage.CommsContract, operation);
		}
	}
}
