/*
 * Builds outgoing messages from operation arguments. The generic ComposeMessages resolves the
 * operation registered for a type, and the other overload asks that operation for its payloads and
 * wraps each in a TxMessage with the JalveVikId constant and an optional destination name. In
 * DEBUG builds, TraceDecodedMessages can feed composed payloads back through
 * ActivityHelper.IncreaseAction to check that each decodes, using a name-to-device map from
 * GetDeviceIds. Multi-part payloads then pass through the same shared assembly table as received
 * messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.Browsing;
using SolteRen.ConMon;
using SolteRen.Conventions.Enums;
using SolteRen.Runtime;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
namespace PRIRORA.WelveZo.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	[Export(typeof(IComposesMessages))]
	internal sealed class DeploymentTable : IComposesMessages
	{
		private static readonly TraceSource trace = new SeverityTraceSource("WelveZo.Implementation.Messaging.MessageComposer");

		private readonly OperationContainer operationContainer;

		private readonly ActivityHelper multiPartMessageManagementAgent;

		[ImportingConstructor]
		private DeploymentTable(OperationContainer operationContainer, ActivityHelper multiPartMessageManagementAgent)
		{
			this.operationContainer = operationContainer;
			this.multiPartMessageManagementAgent = multiPartMessageManagementAgent;
		}

		private static Dictionary<string, DeviceId> GetDeviceIds(IEnumerable<TxMessage> txMessages)
		{
			PriroraAssert.Assert(txMessages != null);
			// Distinct keeps ToDictionary from throwing on repeated destination names. Names that
			// LookUpDeviceId cannot resolve come back null and are filtered out.
			return txMessages.Select((TxMessage tm) => tm.DestinationDeviceName).Distinct().Select(LookUpDeviceId)
				.WhereNotNull()
				.ToDictionary((ConditionContext<string, DeviceId> v) => v.deviceName, (ConditionContext<string, DeviceId> v) => v.deviceId);
		}

		public TxMessage[] ComposeMessages<TOperation>(Arguments arguments, string destinationDeviceName = null) where TOperation : Operation
		{
			Type typeFromHandle = typeof(TOperation);
			if (!operationContainer.TryGetOperation(typeFromHandle, out var operation))
			{
				// A type with no registered operation throws here instead of yielding an empty
				// array.
				throw new NotSupportedException(typeFromHandle + " is not supported");
			}
			return ComposeMessages(operation, arguments, destinationDeviceName);
		}

		public TxMessage[] ComposeMessages(Operation operation, Arguments arguments, string destinationDeviceName = null)
		{
			return operation.BuildMessagePayloads(arguments).Select(delegate(MessagePayload messagePayload)
			{
				// A null or empty name selects the TxMessage constructor that takes no destination
				// name.
				if (string.IsNullOrEmpty(destinationDeviceName))
				{
					return new TxMessage(Constants.JalveVikId, messagePayload);
				}
				return new TxMessage(destinationDeviceName, Constants.JalveVikId, messagePayload);
			}).ToArray();
		}

		/// <summary>
		/// Because of Conditional, calls to this method, including the evaluation of their
		/// arguments, are dropped from non-DEBUG builds.
		/// </summary>
		[Conditional("DEBUG")]
		private void TraceDecodedMessages(TxMessage[] txMessages)
		{
			PriroraAssert.Assert(txMessages != null);
			Dictionary<string, DeviceId> deviceIds = GetDeviceIds(txMessages);
			foreach (TxMessage txMessage in txMessages)
			{
				string destinationDeviceName = txMessage.DestinationDeviceName;
				DeviceId deviceId = deviceIds.TryGetValueOrDefault(destinationDeviceName);
				if (deviceId != null)
				{
					Instruction instruction = multiPartMessageManagementAgent.IncreaseAction(txMessage.Payload, deviceId, ChannelType.Multicast, ChannelDirection.In);
					PriroraAssert.Assert(instruction != null, "TxMessage can not be decoded: " + txMessage);
					// Tracing is skipped when decoding failed, when Verbose is off, or when no
					// parameter state carries a ParameterId other than None.
					if (instruction == null || !trace.Switch.ShouldTrace(TraceEventType.Verbose) || !instruction.OperationArguments.ParameterStates.Any((ParameterStateCollection m) => m.ParameterId != ParameterId.None))
					{
						continue;
					}
					trace.TraceEvent(TraceEventType.Verbose, 0, "Decoded TxMessage bound for {0}: {1}", destinationDeviceName, instruction);
				}
			}
		}

		private static ConditionContext<string, DeviceId> LookUpDeviceId(string deviceName)
		{
			// Either the device lookup or its id may be null, and both cases yield a null result.
			DeviceId deviceId = deviceName.GetDevice()?.SafelyGetDeviceId();
			if (deviceId != null)
			{
				return new ConditionContext<string, DeviceId>(deviceName, deviceId);
			}
			return null;
		}
	}
}
