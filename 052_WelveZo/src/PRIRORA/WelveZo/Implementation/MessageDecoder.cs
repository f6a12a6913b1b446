/*
 * Turns received message payloads into Instructions and reassembles messages that were split over
 * several parts before decoding them. DecodePayload reads the header and rejects unsupported
 * protocol versions with an UnsupportedProtocolVersion result. Otherwise it passes the body either
 * straight to the op code's Operation or into a per-stream StubInvoker held in inFlightMessages.
 * The class is exported as a shared part, so one instance and one in-flight table serve every
 * caller, and that table is touched only under its own lock. A null return means nothing can be
 * delivered yet or the op code is unknown.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using SolteRen;
using SolteRen.ConMon;


namespace PRIRORA.WelveZo.Implementation
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class MessageDecoder
    {
        private readonly OperationContainer operations;

        /// <summary>
        /// Partial messages keyed by stream; an entry lives from its first part until
        /// CompleteMessage removes it once all parts are present.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Disposed in Dispose(bool)")]
        readonly Dictionary<ActionStream, StubInvoker> inFlightMessages = new Dictionary<ActionStream, StubInvoker>();


        [ImportingConstructor]
        private MessageDecoder(OperationContainer operationContainer)
        {
            operations = operationContainer;
        }

        public Instruction DecodeRxMessage(RxMessage message, ChannelType channelType, ChannelDirection direction)
        {
            return DecodePayload(message.Body.Payload, message.Head.SourceDeviceId, channelType, direction);
        }

        public Instruction DecodePayload(MessagePayload payload, DeviceId sourceDeviceId, ChannelType channelType, ChannelDirection direction)
        {
            ByteStream body;
            // The header is returned directly and the body comes back through the out parameter;
            // either may be null.
            var header = StoreEventArgs.LoadEditor(payload, out body);

            if (header == null)
                return null;

            // The version check comes before the body check, so an unsupported sender gets an
            // explicit result even without a body, and any body is disposed here because nothing
            // else will read it.
            if (!header.IsProtocolVersionSupported)
            {
                if (body != null)
                    body.Dispose();
                return new Instruction(sourceDeviceId,
                    new Arguments(Result.UnsupportedProtocolVersion, null)
                );
            }

            if (body == null)
                return null;

            var profile = new MessagingPartProfile(header);

            // The key includes channel type and direction, so the same multi-part id from one
            // device on two channels builds two separate messages.
            return profile.IsFromMultiPart
                ? DecodeMultiPart(new ActionStream(profile.MultiPartId, sourceDeviceId, channelType, direction), header, body)
                : DecodeSinglePart(header, body, sourceDeviceId);
        }

        private Instruction DecodeSinglePart(FormSettings header, ByteStream body, DeviceId sourceDeviceId)
        {
            Operation operation;
            if (!operations.TryGetOperation(header.opCode, out operation))
            {
                body.Dispose();
                return null;
            }
            var commsContract = new CommsContract(header.protocolVersion, header.receivedProtocolVersion);
            Arguments arguments = operation.DecodeByteStream(body, commsContract);
            body.Dispose();
            return arguments == null ? null : new Instruction(sourceDeviceId, arguments);
        }

        //returns null if operation cannot complete now.
        private Instruction DecodeMultiPart(ActionStream messageKey, FormSettings header, ByteStream body)
        {
            lock (inFlightMessages)
            {
                StubInvoker partialMessage;

                // An unknown op code on a first part drops that part and stores nothing.
                if (!TryAddPart(messageKey, header, body, out partialMessage))
                    return null;

                return partialMessage.IsComplete ? CompleteMessage(partialMessage) : null;
            }
        }

        private bool TryAddPart(ActionStream messageKey, FormSettings header, ByteStream body, out StubInvoker partialMessage)
        {
            if (!inFlightMessages.TryGetValue(messageKey, out partialMessage))
            {
                Operation operation;

                if (!operations.TryGetOperation(header.opCode, out operation))
                {
                    body.Dispose();
                    return false;
                }

                // The contract and op code are taken from the first part seen; later parts only
                // add buffers.
                inFlightMessages[messageKey] = partialMessage = new StubInvoker(header.protocolVersion, messageKey)
                {
                    CommsContract = new CommsContract(header.protocolVersion, header.receivedProtocolVersion),
                    OpCode = header.opCode
                };
            }

            partialMessage.AddBuffer(header, body);
            return true;
        }

        private Instruction CompleteMessage(StubInvoker partialMessage)
        {
            // Removal happens before decoding, so the stream key is freed even when the op code
            // lookup or the decode then fails.
            if (!inFlightMessages.Remove(partialMessage.MessageKey))
                PriroraAssert.Assert(false);

            Operation operation;

            if (!operations.TryGetOperation(partialMessage.OpCode, out operation))
                return null;

            return partialMessage.TryDecode(partialMessage.CommsContract, operation);
        }
    }
}
