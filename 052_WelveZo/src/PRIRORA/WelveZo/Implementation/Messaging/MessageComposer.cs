using PRIRORA.DanteDotNet.Browsing;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Messaging
{
    public sealed class MessageComposer
    {
        private MessageComposer() { }

        private static readonly Lazy<MessageComposer> messageComposer =
            new Lazy<MessageComposer>(() => new MessageComposer());

        private static readonly TraceSource traceSource = new SeverityTraceSource(
            "WelveZo.Implementation.Messaging.MessageComposer");

        public static MessageComposer Instance => messageComposer.Value;

        /// <summary>
        /// Compose transmit messages from a set of {operation, arguments} pairs.
        /// </summary>
        public TxMessage[] ComposeMessages<TOperation>(Operations.Arguments arguments, string description, bool buildingControlMessages, string destinationDeviceName = null) 
            where TOperation : Operations.Operation
        {
            // Convert all messages to MessagePayloads.
            Type operationType = typeof(TOperation);
            Operations.Operation operation;

            if (!OperationContainer.Instance.TryGetOperation(operationType, out operation))
            {
                throw new NotSupportedException($"{operationType} is not supported");
            }

            var payloads = ComposeMessagePayloads(operation, arguments, buildingControlMessages);

            TxMessage[] messages = payloads.Select(
                messagePayload =>
                {
                    if (!String.IsNullOrEmpty(destinationDeviceName))
                    {
                        return new TxMessage(destinationDeviceName, Constants.JalveVikId, messagePayload, description);
                    }
                    else
                    {
                        return new TxMessage(Constants.JalveVikId, messagePayload, description);
                    }
                }).ToArray();

            QualityAssurance(messages);

            return messages;
        }

        /// <summary>
        /// Converts uint to bytes reversed to account for endianness.
        /// </summary>
        private static IEnumerable<byte> ConvertUIntToBytes(uint value)
        {
            return BitConverter.GetBytes(value).Reverse();
        }

        /// <summary>
        /// Converts a uint sequence to bytes reversed to account for endianness. 
        /// </summary>
        private static IEnumerable<byte> ConvertUIntsToBytes(IEnumerable<uint> values) => values.SelectMany(v => ConvertUIntToBytes(v));

        private static uint[] MapParameterState(ParameterId parameterId, ParameterData data, Operation operation)
        {
            var instructionInArray = new List<uint>();

            ParameterDereferencer dereferencer = new ParameterDereferencer(data);
            instructionInArray.AddRange(dereferencer.Dereference);

            if ((operation as ParameterOperation)?.ContainsParameterData ?? true)
            {
                TypeCodec dataEncoder = TypeCodecRegistry.Instance.GetCodec(parameterId);
                // Encode its data.
                instructionInArray.AddRange(dataEncoder.Encode(data.State));
            }

            if (operation is ParameterOperation && ((ParameterOperation)operation).ContainsResultCode)
            {
                instructionInArray.Add((uint)data.ResultCode);
            }

            return instructionInArray.ToArray();
        }

        /// <summary>
        /// Composes a set of MessagePayloads, given a set of ParameterStateCollection sets to transmit.
        /// Payloads are composed contextually, based on their arguments eg the transmitters CommsContract, the maximum size 
        /// permitted for that message, whether it will contain parameter data, and whether it contains a MultipartID etc..
        /// </summary>
        public MessagePayload[] ComposeMessagePayloads(Operation operation, Arguments arguments, bool buildingControlMessages)
        {
            // Set up parameters that won't change throughout the payload.
            MessageHeader header = new MessageHeader(
                arguments.CommsContract.ProtocolVersion,
                arguments.CommsContract.DeviceContractVersion,
                operation.OpCode,
                ProtocolVersioning.VersionHasDeviceContractVersioning(arguments.CommsContract.ProtocolVersion));
            
            uint maximumSize = buildingControlMessages
                                   ? MessagePayload.MaxControlSizeBytes
                                   : MessagePayload.MaxMonitoringSizeBytes;

            List<byte[]> messagePayloads = new List<byte[]>();

            foreach (ParameterStateCollection parameterStateCollection in arguments.ParameterStates)
            {
                if (!parameterStateCollection.States.Any())
                {
                    // This (single) Parameter State doesn't have any actual states. 
                    // Send an empty ParameterInstruction in one message.

                    ParameterHeader paramHeader = new ParameterHeader(
                        parameterStateCollection.ParameterId, 0, 0,
                        ProtocolVersioning.VersionHasLegacyParameterVersioning(header.ProtocolVersion));

                    messagePayloads.Add(ConvertUIntsToBytes(paramHeader.Words).ToArray());
                }
                else
                {
                    // This instruction has parameter state data - process and segment over as many payloads 
                    // as necessary.
                    uint parameterHeaderWordCount = (uint)new ParameterHeader(parameterStateCollection.ParameterId, 0, 0,
                        ProtocolVersioning.VersionHasLegacyParameterVersioning(header.ProtocolVersion)).Words.Count();
                    uint payloadSizeLimit = maximumSize / sizeof(uint) - header.WordCount - parameterHeaderWordCount;

                    List<uint> currentPayload = new List<uint>();

                    // For each state, serialize that state, and add a provisional new payload with that state.
                    // Add the serialized state to that provisional payload. 
                    //  - If the provisional new payload's size is greater than the limit imposed by the communications mechanism,
                    //    add the new completed payload to the list of payloads and start over constructing a provisional payload.
                    //  - Else, set that provisional payload as the current payload.
                    //
                    // After processing all states, if there is a current payload, submit it as well.

                    // Don't process based on actual #states. Process one extra null state until
                    // we've hit the end of our list of states and processed everything.
                    for (int index = 0; index <= parameterStateCollection.States.Count(); index++)
                    {
                        var isAtEnd = (index >= parameterStateCollection.States.Count());
                        ParameterData state = isAtEnd ? null : 
                            parameterStateCollection.States.ElementAt(index);

                        uint[] serialized = state == null ? null : 
                            MapParameterState(parameterStateCollection.ParameterId, state, operation);

                        if (isAtEnd || (serialized != null && currentPayload.Count + serialized.Length > payloadSizeLimit))
                        {
                            ParameterHeader paramHeader = new ParameterHeader(
                                parameterStateCollection.ParameterId,
                                (uint)currentPayload.Count,
                                ChecksumExtensions.ComputeChecksum(currentPayload),
                                ProtocolVersioning.VersionHasLegacyParameterVersioning(header.ProtocolVersion));

                            messagePayloads.Add(ConvertUIntsToBytes(paramHeader.Words.Concat(currentPayload)).ToArray());
                            currentPayload.Clear();
                        }

                        if (serialized != null)
                        {
                            currentPayload.AddRange(serialized);
                        }
                    }
                }
            }

            // Set the multiPart flag, so control instructions can be split across many packets.
            bool setMultiPartFlag = operation.SupportsMultiPartMessaging && (messagePayloads.Count != 1);

            if (setMultiPartFlag)
            {
                // Set the next multi-part ID in the header.
                header.MultiPartId = Operation.GetNewMultiPartMessageId();
                header.MultiPartTotal = (uint)messagePayloads.Count;
            }

            return messagePayloads.Select(
                (messagePayload, index) =>
                {
                    if (setMultiPartFlag)
                    {
                        header.MultiPartIndex = (uint)index;
                    }

                    return new MessagePayload(ConvertUIntsToBytes(header.Words).Concat(messagePayload).ToArray());
                }).ToArray();
        }

        [Conditional("DEBUG")]
        private void QualityAssurance(TxMessage[] messages)
        {
            PriroraAssert.Assert(messages != null);

            // Create a dictionary to map of device name to DeviceId.
            var deviceMap = CreateNameDeviceIdMap(messages);

            foreach (var message in messages)
            {
                string destinationDeviceName = message.DestinationDeviceName;
                var destinationDeviceId = deviceMap.TryGetValueOrDefault(destinationDeviceName, null);

                if (destinationDeviceId == null)
                {
                    continue;
                }

                // We can't assert that these can be decoded if they aren't destined for a known device, as they may
                // contain headers meant for other devices which don't parse.
                var parsedInstruction = MessageDecoder.Instance.Decode(message.Payload, destinationDeviceId, ChannelType.Control,
                    ChannelDirection.TX);
                PriroraAssert.Assert(parsedInstruction != null, "TxMessage can not be decoded: " + message);

                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    // This is actually fairly expensive to leave in even with tracing off because we don't know the
                    // trace level until runtime, unlike our assert which is compiled out of release.
                    if (parsedInstruction.OperationArguments.ParameterStates.Any(p => p.ParameterId != ParameterId.BulkStatus))
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Decoded TxMessage bound for {0}: {1}",
                            destinationDeviceName, parsedInstruction);
                    }
                }
            }
        }

        private static Dictionary<string, DeviceId>
            CreateNameDeviceIdMap(IEnumerable<TxMessage> messages)
        {
            PriroraAssert.Assert(messages != null);

            return messages.Select(message => message.DestinationDeviceName)
                .Distinct()
                .Select(
                    deviceName =>
                        new
                        {
                            deviceName,
                            device = deviceName.GetDevice()?.SafelyGetDeviceId()
                        })
                .Where(pair => pair.device != null)
                .ToDictionary(pair => pair.deviceName, pair => pair.device);
        }
    }
}
