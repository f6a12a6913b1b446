/*
 * Decodes received payloads into Instructions, either directly for single-part messages or by
 * collecting parts of a multi-part message until it is complete. AllocateTemplate splits a payload
 * into a header and parameter bytes. It returns null for a missing header or parameter bytes, and
 * an UnsupportedProtocolVersion instruction when RebuildOutline is false. The multi-part
 * dictionary is shared across calls. It is only touched under a lock, and an entry is removed once
 * its collection reports completion.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class MessageDecoder
    {
        /// <summary>
        /// The key combines the multi-part id with the source device, channel type and direction,
        /// so parts from different devices or channels that share an id are kept apart.
        /// </summary>
        private readonly Dictionary<AssistantResolver, PackageSite> multiPartCollections = new Dictionary<AssistantResolver, PackageSite>();
        private readonly OperationContainer operationContainer;

        [ImportingConstructor]
        private MessageDecoder(OperationContainer operationContainer)
        {
            this.operationContainer = operationContainer;
        }

        public Instruction SearchDevice(
            RxMessage message,
            ChannelType channelType,
            ChannelDirection channelDirection
        )
        {
            return AllocateTemplate(message.Body.Payload, message.Head.SourceDeviceId, channelType, channelDirection);
        }

        public Instruction AllocateTemplate(
            MessagePayload payload,
            DeviceId sourceDeviceId,
            ChannelType channelType,
            ChannelDirection channelDirection
        )
        {
            ByteStream parameterBytes;
            CommandStream payloadHeader = FunctionSettings.IncreaseProcess(payload, out parameterBytes);

            if (payloadHeader == null)
            {
                return null;
            }

            // An unsupported protocol version still gives the caller an Instruction for the source
            // device, carrying only the UnsupportedProtocolVersion result instead of null.
            if (!payloadHeader.RebuildOutline)
            {
                return new Instruction(
                    sourceDeviceId,
                    new Arguments(Result.UnsupportedProtocolVersion)
                );
            }

            if (parameterBytes == null)
            {
                return null;
            }

            var messagingPartProfile = new MessagingPartProfile(payloadHeader);

            return messagingPartProfile.IsFromMultiPart
                ? DecodeMultiPart(new AssistantResolver(messagingPartProfile.MultiPartId, sourceDeviceId, channelType, channelDirection), payloadHeader, parameterBytes)
                : DecodeSinglePart(payloadHeader, parameterBytes, sourceDeviceId);
        }

        private Instruction DecodeSinglePart(CommandStream payloadHeader, ByteStream parameterBytes, DeviceId sourceDeviceId)
        {
            Operation operation;

            // An unknown opcode ends decoding here, so the parameter stream is disposed before
            // returning null.
            if (!operationContainer.TryGetOperation(payloadHeader.optionsPosition, out operation))
            {
                parameterBytes.Dispose();
                return null;
            }

            var commsContract = new CommsContract(payloadHeader.parentName, payloadHeader.lastSyncObject);

            // The finally block disposes the parameter bytes whether decoding succeeds, returns
            // null or throws.
            try
            {
                var operationArguments = operation.DecodeByteStream(parameterBytes, commsContract);

                if (operationArguments == null)
                {
                    return null;
                }

                return new Instruction(sourceDeviceId, operationArguments);
            }
            finally
            {
                parameterBytes.Dispose();
            }
        }

        private Instruction DecodeMultiPart(
            AssistantResolver multiPartKey,
            CommandStream payloadHeader,
            ByteStream parameterBytes
        )
        {
            // Adding a part, checking for completion and removing the finished collection all run
            // under one lock, so two threads cannot complete or remove the same collection.
            lock (multiPartCollections) {
                // Null is returned for every part except the one that completes the collection,
                // and also when the opcode is unknown.
                if (TryAddToMultiPart(multiPartKey, payloadHeader, parameterBytes, out PackageSite collection)) {
                    if (collection.SplitFormAndClearCommand) {
                        return DecodeCompletedMultiPart(collection);
                    }
                }
            }

            return null;
        }

        private bool TryAddToMultiPart(
            AssistantResolver multiPartKey,
            CommandStream payloadHeader,
            ByteStream parameterBytes,
            out PackageSite collection
        )
        {
            if (!multiPartCollections.TryGetValue(multiPartKey, out collection))
            {
                Operation operation;

                // The opcode is checked only when a key is first seen. If it is unknown, the call
                // returns false and nothing is stored.
                if (!operationContainer.TryGetOperation(payloadHeader.optionsPosition, out operation))
                {
                    return false;
                }

                // The CommsContract and OpCode come from the header of the part that created the
                // collection. Later parts with the same key reuse them.
                collection = multiPartCollections[multiPartKey] = new PackageSite(payloadHeader.parentName, multiPartKey) {
                    CommsContract = new CommsContract(payloadHeader.parentName, payloadHeader.lastSyncObject),
                    OpCode = payloadHeader.optionsPosition
                };
            }

            // Add the message to the multipart collection.
            collection.JoinQueueAndClearCommand(payloadHeader, parameterBytes);
            return true;
        }

        private Instruction DecodeCompletedMultiPart(PackageSite collection)
        {
            // We have all of the messages -- We can remove the MultiPartMessageCollection
            // and decode the message.
            multiPartCollections.Remove(collection.FormatServerAndClearCommand);

            Operation operation;

            if (!operationContainer.TryGetOperation(collection.OpCode, out operation))
            {
                return null;
            }

            return collection.ResolveStoreAndClearCommand(collection.CommsContract, operation);
        }
    }
}
