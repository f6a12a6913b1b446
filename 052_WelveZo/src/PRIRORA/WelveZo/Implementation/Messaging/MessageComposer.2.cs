/*
 * Builds outgoing TxMessages from an Operation and its Arguments, one message per payload the
 * operation produces, addressed to a named device or left unaddressed when no name is given. The
 * generic overload finds the registered Operation for a type and fails with NotSupportedException
 * when none exists. In debug builds a check can decode each composed message back through the
 * shared MessageDecoder to confirm it is readable, tracing the result at verbose level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.WelveZo.Implementation.Messaging
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IComposesMessages))]
    sealed class MessageComposer : IComposesMessages
    {
        private readonly OperationContainer operations;
        private readonly MessageDecoder messageDecoder;

        [ImportingConstructor]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Messaging is disposed by plugin index")]
        private MessageComposer(OperationContainer operationContainer, MessageDecoder decoder)
        {
            operations = operationContainer;
            messageDecoder = decoder;
        }
        private static readonly TraceSource EvveRoverndorImplementationMessagingMessagecomposerTraceSource = new SeverityTraceSource("WelveZo.Implementation.Messaging.MessageComposer");

        [Conditional("DEBUG")]
        private void VerifyComposedMessages(TxMessage[] messages)
        {
            PriroraAssert.Assert(messages != null);
            var deviceIds = GetDeviceIds(messages);
            foreach (var message in messages)
            {
                string deviceName = message.DestinationDeviceName;
                // Messages whose destination resolved to no device id are skipped rather than
                // asserted on.
                var deviceId = DictionaryHelperFunctions.TryGetValueOrDefault<string, DeviceId>(deviceIds, deviceName, null);
                if (deviceId != null)
                {
                    // The round trip runs through the same DecodePayload used for received data,
                    // with the channel fixed to RealTime and the direction to Tx.
                    Instruction instruction = messageDecoder.DecodePayload(message.Payload, deviceId, ChannelType.RealTime, ChannelDirection.Tx);
                    PriroraAssert.Assert(instruction != null, "TxMessage can not be decoded: " + message);
                    // Tracing happens only at verbose level and only for instructions carrying at
                    // least one non-zero parameter id.
                    if (instruction != null && EvveRoverndorImplementationMessagingMessagecomposerTraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                        if (instruction.OperationArguments.ParameterStates.Any(state => state.ParameterId != 0))
                            EvveRoverndorImplementationMessagingMessagecomposerTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Decoded TxMessage bound for {0}: {1}", deviceName, instruction);
                }
            }
        }
        private static Dictionary<string, DeviceId> GetDeviceIds(IEnumerable<TxMessage> messages)
        {
            PriroraAssert.Assert(messages != null);
            // Each distinct destination name is resolved once; names whose device or id cannot be
            // found are dropped, so the dictionary maps only resolvable names.
            return messages.Select(message => message.DestinationDeviceName).Distinct().Select(deviceName =>
            {
                var deviceId = deviceName.GetDevice()?.SafelyGetDeviceId();
                return deviceId == null ? null : new ComponentSite<string, DeviceId>(deviceName, deviceId);
            }).WhereNotNull().ToDictionary(site => site.deviceName, site => site.deviceId);
        }
        public TxMessage[] ComposeMessages<TOperation>(Arguments arguments, string destinationDeviceName = null) where TOperation : Operation
        {
            var operationType = typeof(TOperation);
            Operation operation;
            if (!operations.TryGetOperation(operationType, out operation))
                throw new NotSupportedException(operationType + " is not supported");
            return ComposeMessages(operation, arguments, destinationDeviceName);
        }

        public TxMessage[] ComposeMessages(Operation operation, Arguments arguments, string destinationDeviceName = null)
        {
            // The arguments go to BuildMessagePayloads and each payload becomes one message; a
            // null or empty destination name selects the constructor without a device name.
            return operation.BuildMessagePayloads(arguments).Select(payload =>
                string.IsNullOrEmpty(destinationDeviceName) ? new TxMessage(Constants.JalveVikId, payload) : new TxMessage(destinationDeviceName, Constants.JalveVikId, payload)
            ).ToArray();
        }
    }
}
