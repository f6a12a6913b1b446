/*
 * Turns operation arguments into outgoing TxMessage arrays, and in DEBUG builds can decode those
 * messages back for tracing. The generic ComposeMessages finds the Operation registered for a type
 * in the OperationContainer and passes it to the non-generic overload, which builds one TxMessage
 * per payload. TraceDecodedMessages first maps destination names to device ids by scanning all
 * devices. It then feeds each payload back through the shared MessageDecoder and writes a verbose
 * trace only when decoding yields parameters with defined ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.Browsing;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Shared creation policy gives one composer per composition container, exported both through
    /// IComposesMessages and as the concrete type.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IComposesMessages))]
    [Export]
    internal sealed class MessageComposer : IComposesMessages
    {
        private static readonly TraceSource traceSource = new SeverityTraceSource(
            "WelveZo.Implementation.Messaging.MessageComposer"
            , true
        );

        private readonly OperationContainer operationContainer;
        private readonly MessageDecoder messageDecoder;

        [ImportingConstructor]
        private MessageComposer(OperationContainer operationContainer, MessageDecoder messageDecoder)
        {
            this.operationContainer = operationContainer;
            this.messageDecoder = messageDecoder;
        }

        private static Dictionary<string, DeviceId> GetDeviceIdsByName(IEnumerable<TxMessage> messages)
        {
            // Distinct makes each destination name appear once, which ToDictionary requires
            // because it throws on duplicate keys; lookups that return null are dropped before the
            // dictionary is built.
            var deviceIdPairs = messages.Select(GetDestinationDeviceName).Distinct().Select(LookupDeviceId).WhereNotNull();
            Func<CommandManager<string, DeviceId>, string> keySelector = GetPairDeviceName;
            Func<CommandManager<string, DeviceId>, DeviceId> valueSelector = GetPairDeviceId;

            return deviceIdPairs.ToDictionary(keySelector, valueSelector);
        }

        public TxMessage[] ComposeMessages<TOperation>(
            Arguments arguments,
            string destinationDeviceName = null
        )
            where TOperation : Operation
        {
            var operationType = typeof (TOperation);
            Operation operation;

            // The lookup is keyed by the CLR type of the operation, so asking for an unregistered
            // type fails here before any payload is built.
            if (!operationContainer.TryGetOperation(operationType, out operation))
            {
                throw new NotSupportedException(operationType + " is not supported");
            }
            return ComposeMessages(operation, arguments, destinationDeviceName);
        }

        public TxMessage[] ComposeMessages(
            Operation operation,
            Arguments arguments,
            string destinationDeviceName = null
        )
        {
            // A null or empty destination selects the TxMessage constructor without a device name.
            // For example, three payloads with destination "" become three unaddressed messages,
            // while "Amp1" gives three messages addressed to Amp1.
            var messages = operation.BuildMessagePayloads(arguments)
                .Select(payload => string.IsNullOrEmpty(destinationDeviceName)
                    ? new TxMessage(Constants.JalveVikId, payload)
                    : new TxMessage(destinationDeviceName, Constants.JalveVikId, payload))
                .ToArray();
            return messages;
        }

        /// <summary>
        /// Calls to this method are removed by the compiler in builds without DEBUG, and their
        /// arguments are not evaluated.
        /// </summary>
        [Conditional("DEBUG")]
        private void TraceDecodedMessages(TxMessage[] messages)
        {
            var connections = GetDeviceIdsByName(messages);

            foreach (var message in messages)
            {
                var destinatonDeviceName = message.DestinationDeviceName;
                // Names that were not resolved above are expected to give null here, and the null
                // check below skips those messages.
                var destinationDeviceId = connections.TryGetValueOrDefault(destinatonDeviceName);

                if (destinationDeviceId != null)
                {
                    // The outgoing payload is decoded with the receive-side decoder as a command
                    // on a Tx channel, using the destination device as the source id.
                    var rxMessage = messageDecoder
                        .AllocateTemplate(
                            message.Payload,
                            destinationDeviceId,
                            ChannelType.Command,
                            ChannelDirection.Tx
                        );

                    // Checking the switch first avoids formatting trace output when verbose
                    // tracing is off.
                    if (rxMessage != null && traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        var parameterMessages = rxMessage.OperationArguments.ParameterStates;
                        // A message is traced only if at least one parameter state has a
                        // ParameterId other than Undefined.
                        if (parameterMessages.Any(HasDefinedParameterId))
                        {
                            traceSource.TraceEvent(
                                TraceEventType.Verbose,
                                0,
                                "Decoded TxMessage bound for {0}: {1}", destinatonDeviceName, rxMessage);
                        }
                    }
                }
            }
        }

        private static string GetDestinationDeviceName(TxMessage message)
        {
            return message.DestinationDeviceName;
        }

        private static CommandManager<string, DeviceId> LookupDeviceId(string deviceName)
        {
            // Every device is scanned for each distinct name, and the first one whose Name matches
            // exactly is used.
            var device = Device.GetAllDevices()
                .FirstOrDefault(candidate => candidate.Name == deviceName);

            if (device != null)
            {
                var deviceId = device.SafelyGetDeviceId();

                // A device that is found but yields no id is treated the same as a missing device,
                // so null is returned.
                if (deviceId != null)
                {
                    return new CommandManager<string, DeviceId>(deviceName, deviceId);
                }
            }
            return null;
        }

        private static string GetPairDeviceName(CommandManager<string, DeviceId> pair)
        {
            return pair.deviceName;
        }

        private static DeviceId GetPairDeviceId(CommandManager<string, DeviceId> pair)
        {
            return pair.deviceId;
        }

        private static bool HasDefinedParameterId(ParameterStateCollection parameterState)
        {
            return parameterState.ParameterId != ParameterId.Undefined;
        }
    }
}
