/*
 * Turns received device message payloads into Instruction objects. The MessageParser singleton
 * reads a MessageHeader from the payload, rejects unknown protocol versions and opcodes, and then
 * either decodes the rest at once or buffers it per device until every part of a multi-part
 * message has arrived. DecodeParameters walks the concatenated bodies one parameter block at a
 * time: it reads a ParameterHeader, verifies the block checksum, decodes one or more entries, and
 * groups them by parameter id. MessageHeader and ParameterHeader parse big-endian uint32 words
 * from a BinaryReader, and their Words properties emit them again in wire order. The only shared
 * mutable state is the pending multi-part dictionary, which is guarded by multiPartLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SolteRen;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using ConMon = SolteRen.ConMon;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    class MessageParser
    {
        /// <summary>
        /// Holds in-progress multi-part receivers per source device, matched by MultiPartId. An
        /// entry is removed once its message is complete, and a device key is dropped when its list
        /// empties. It is only touched inside multiPartLock.
        /// </summary>
        private readonly Dictionary<DeviceId, List<QueueSerializerActivityQueue>> pendingMultiPartMessages =
            new Dictionary<DeviceId, List<QueueSerializerActivityQueue>>();
        private readonly object multiPartLock = new object();

        #region Singleton
        private MessageParser() {}
        /// <summary>
        /// Lazy uses its default thread-safe mode, so concurrent first calls to Instance still
        /// construct exactly one parser.
        /// </summary>
        private static readonly Lazy<MessageParser> instance = new Lazy<MessageParser>(
                               () => new MessageParser());
        public static MessageParser Instance
        {
            get{ return instance.Value; }
        }
        #endregion Singleton

        /// <summary>
        /// Processes a received message.
        /// </summary>
        /// <param name="message">The received message.</param>
        /// <returns>Instruction.</returns>
        public Instruction ProcessMessage(ConMon.RxMessage message,
                                          ConMon.ChannelType channelType,
                                          ConMon.ChannelDirection channelDirection)
        {
            PriroraAssert.Assert(message != null);

            // Unwraps the received message and passes on its payload and source device id; channel
            // type and direction are forwarded but not read by the payload decoder.
            return ProcessMessagePayload(message.Body.Payload, message.Head.SourceDeviceId, 
                            channelType, channelDirection);
        }

        private uint ResultCodeSizeInWords(Operation operation)
        {
            // Returns 1 when each decoded entry is followed by a result-code word, and 0
            // otherwise. DecodeParameters subtracts it from the decoder's word budget so the
            // decoder does not consume that trailing word.
            return (operation as ParameterOperation)?.ContainsResultCode == true ? 1u : 0u;
        }

        private ParameterData CreateParameterData(ParameterDereferencer dereferencer, ResultCode resultCode, object data)
        {
            // A channel number takes precedence over an ownership domain. Plain ParameterData is
            // used only when neither is present.
            if (dereferencer.ChannelNumber.HasValue)
            {
                return (new ParameterChannelData(resultCode, dereferencer.ChannelNumber, data));
            }
            else if (dereferencer.OwnershipDomain != null)
            {
                return (new OwnershipDomainData(dereferencer.OwnershipDomain, resultCode, data));
            }
            else
            {
                return (new ParameterData(resultCode, data));
            }
        }


        private bool IsChecksumInvalid(BinaryReader reader, uint sizeInWords, uint expectedChecksum)
        {
            // Reads the block as big-endian words and then seeks back by the same byte count, so
            // the caller decodes the block from its start. For example, size 3 reads 12 bytes and
            // seeks back -12. The caller has already bounded sizeInWords.
            var words = new uint[sizeInWords];
            for (var i = 0; i < (long)sizeInWords; i++)
            {
                words[i] = reader.ReadUInt32BigEndian();
            }
            reader.BaseStream.Seek(-(long)(sizeInWords * 4u), SeekOrigin.Current);
            return OptionsSetActivityQueue.PublishDeployment(words) != expectedChecksum;
        }

        private Instruction DecodeParameters(DeviceId deviceId, CommsContract commsContract,
                                             Operation operation, params IEnumerable<byte>[] bodies)
        {
            // Concatenates all bodies into one read-only stream so a parameter block may span part
            // boundaries; a single-part message passes one body.
            var payloadMemoryStream = new MemoryStream(bodies.SelectMany(x => x).ToArray(), false);
            var payloadReader = new BinaryReader(payloadMemoryStream);
            // Uses the operation's DefaultResult, or 0 when the operation is not a
            // ParameterOperation. This result is returned for every successful decode.
            var result = (Result)((operation as ParameterOperation)?.DefaultResult ?? 0);
            var newState = new Dictionary<ParameterId, List<ParameterData>>();
            // Switches to aggregate mode after the first marker block and never switches back (see
            // the end of the loop). In aggregate mode, later headers carry neither a result code
            // nor a checksum.
            bool lastPartOfAggregateParameter = false;

            while (payloadMemoryStream.Position < payloadMemoryStream.Length)
            {
                var parameter = new ParameterHeader(payloadReader, commsContract.ProtocolVersion,
                                                    operation, lastPartOfAggregateParameter);

                // Any block whose declared size exceeds this bound rejects the whole message as
                // corrupt before anything is read from the block.
                if (parameter.Size > (ConMon.MessagePayload.MaxStaticSizeBytes * 4u * 100u))
                {
                    return new Instruction(deviceId, new Arguments(Result.DataAssumedCorrupt, null));
                }

                // An Update result with parameter id 0 marks a block without a data field, and
                // this marker turns on aggregate mode for the following headers.
                var noParameterDataField = result == Result.Update && parameter.ParameterId == 0;

                // The block ends size words past the current position. For example, position 20
                // with size 3 gives blockEnd 32.
                long blockEnd = payloadMemoryStream.Position + (parameter.Size * 4u);

                // The checksum is verified for marker blocks and for every block read before
                // aggregate mode. It is skipped only for data blocks in aggregate mode, whose
                // headers read no checksum.
                if (!(!noParameterDataField && lastPartOfAggregateParameter)
                    && IsChecksumInvalid(payloadReader, parameter.Size, parameter.Checksum))
                {
                    return new Instruction(deviceId, new Arguments(Result.BadChecksum, null));
                }

                // Blocks with an undefined id get no entry and are skipped by their full size.
                if (parameter.ParameterId.IsDefined())
                {
                    List<ParameterData> parameterList;
                    // A repeated parameter id appends to the existing list, so one id can collect
                    // entries from several blocks.
                    if (!newState.TryGetValue(parameter.ParameterId, out parameterList))
                    {
                        parameterList = new List<ParameterData>();
                        newState.Add(parameter.ParameterId, parameterList);
                    }

                    // An operation that is not a ParameterOperation is treated as carrying data.
                    if (((operation as ParameterOperation)?.ContainsParameterData ?? true) && !noParameterDataField)
                    {
                        var parameterDecoder = TreeNodeActivityQueue.FreeCondition.JoinCommand(parameter.ParameterId);
                        // A block may hold several entries, each made of a dereferencer, a decoded
                        // value and an optional result code, read until blockEnd is reached.
                        while (payloadMemoryStream.Position < blockEnd)
                        {
                            var resultCode = parameter.ResultCode;
                            var parameterDereferencer = new ParameterDereferencer(payloadReader, parameter.ParameterId);
                            object decodedParameterData = null;
                            // For example, with 10 words left and a trailing result code, the
                            // decoder is given a budget of 9 words.
                            var remainingParameterLength = (uint)((blockEnd - payloadMemoryStream.Position) / 4) - ResultCodeSizeInWords(operation);
                            decodedParameterData = parameterDecoder.Decode(payloadReader, remainingParameterLength);
                            if ((operation as ParameterOperation)?.ContainsResultCode ?? false)
                            {
                                // When present, the per-entry result code replaces the one from
                                // the header.
                                resultCode = (ResultCode)payloadReader.ReadUInt32BigEndian();
                            }
                            parameterList.Add(CreateParameterData(parameterDereferencer, resultCode, decodedParameterData));
                        }
                    }
                    else if (!noParameterDataField)
                    {
                        // Data-less operations skip the block. For a marker block nothing is
                        // skipped, and the next header is read directly after this one.
                        payloadReader.BaseStream.Seek((long)(parameter.Size * 4u), SeekOrigin.Current);
                    }
                }
                else
                {
                    payloadReader.BaseStream.Seek((long)(parameter.Size * 4u), SeekOrigin.Current);
                }

                lastPartOfAggregateParameter = lastPartOfAggregateParameter || noParameterDataField;
            }

            // Each id becomes a ParameterStateCollection. The CommsContract is attached so
            // consumers see which protocol and contract versions produced the data.
            var args = new Arguments(result, newState.Select((KeyValuePair<ParameterId, List<ParameterData>> pair) =>
                                                  new ParameterStateCollection(pair.Key, pair.Value))) 
                                                  { CommsContract = commsContract };
            return new Instruction(deviceId, args);
        }

        /// <summary>
        /// Processes the messages.
        /// </summary>
        /// <param name="messagePayload">The message payload.</param>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>Instruction.</returns>
        public Instruction ProcessMessagePayload(ConMon.MessagePayload messagePayload, DeviceId deviceId,
                                                 ConMon.ChannelType channelType, ConMon.ChannelDirection channelDirection)
        {
            PriroraAssert.Assert(messagePayload != null, "messagePayload is null");
            PriroraAssert.Assert(deviceId != null, "deviceId is null");

            Stream dataStream = new MemoryStream(messagePayload.Data, false);
            var dataReader = new BinaryReader(dataStream);
            // Reading the header advances dataStream to the first parameter header; its position
            // is used below to slice off the header bytes.
            var messageHeader = new MessageHeader(dataReader);

            // Version checking comes first because the header layout and parameter headers depend
            // on the protocol version.
            if (!ProtocolVersioning.VersionIsComprehensible(messageHeader.ProtocolVersion))
            {
                return new Instruction(deviceId, new Arguments(Result.UnsupportedProtocolVersion, null));
            }

            Operation operationProperties;
            // An opcode without a registered Operation is treated as corrupt data rather than as
            // an unsupported feature.
            if (!OperationContainer.Instance.TryGetOperation(messageHeader.OpCode, out operationProperties))
            {
                return new Instruction(deviceId, new Arguments(Result.DataAssumedCorrupt, null));
            }

            var commsContract =
                new CommsContract(messageHeader.ProtocolVersion,
                                  messageHeader.DeviceContractVersion);

            // Skips the header bytes using the position captured now, leaving only parameter data
            // for decoding.
            var dataArray = messagePayload.Data.Skip((int)dataStream.Position);
            // Stays null when a multi-part message is still incomplete, and that null is what the
            // caller receives.
            Instruction result = null;

            // A total of 0 marks a single-part message, which is decoded immediately without
            // touching the shared state.
            if (messageHeader.MultiPartTotal == 0)
            {
                result = DecodeParameters(deviceId, commsContract, operationProperties, dataArray);
            }
            else
            {
                // Lookup, insert, completion and removal all happen under one lock so concurrent
                // parts for the same message cannot race.
                lock ( multiPartLock )
                {
                    List<QueueSerializerActivityQueue> valuesByDeviceId;
                    if (!pendingMultiPartMessages.TryGetValue(deviceId, out valuesByDeviceId))
                    {
                        valuesByDeviceId = new List<QueueSerializerActivityQueue>();
                        pendingMultiPartMessages.Add(deviceId, valuesByDeviceId);
                    }

                    // Parts are matched by MultiPartId within the device. The first part seen with
                    // a new id creates a receiver sized by MultiPartTotal.
                    var receiver = valuesByDeviceId.FirstOrDefault(x => x.MultiPartId == messageHeader.MultiPartId);
                    if (receiver == null)
                    {
                        receiver = new QueueSerializerActivityQueue(messageHeader.MultiPartId,
                                                        messageHeader.MultiPartTotal);
                        valuesByDeviceId.Add(receiver);
                    }

                    // Stores this part's bytes at its index within the receiver.
                    receiver.FreeCondition(messageHeader.MultiPartIndex, dataArray);

                    if (receiver.BuildAssistant)
                    {
                        // The opcode and contract of the part that completes the message are used
                        // for decoding all of its bodies.
                        result = DecodeParameters(deviceId, commsContract, operationProperties, receiver.Bodies);
                        // Called with a predicate matching this MultiPartId, so a later message
                        // reusing the id starts with a fresh receiver.
                        ListExtensions.Remove(valuesByDeviceId, (object)null,
                                              (x, unused) => x.MultiPartId == messageHeader.MultiPartId);
                        if (!valuesByDeviceId.Any())
                        {
                            pendingMultiPartMessages.Remove(deviceId);
                        }
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Holds the message header words: protocol version, an optional device contract version,
    /// multi-part id, total and index, and opcode.
    /// </summary>
    class MessageHeader
    {
        private readonly Version protocolVersion;
        private readonly Version deviceContractVersion;
        private uint multiPartId;
        private uint multiPartTotal;
        private uint multiPartIndex;
        private readonly uint opCode;
        private readonly bool hasLegacyParameterVersion;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageHeader"/> class.
        /// </summary>
        /// <param name="protocolVersion">The protocol version.</param>
        /// <param name="deviceContractVersion">The device contract version.</param>
        /// <param name="msgId">The MSG identifier.</param>
        /// <param name="msgTotal">The MSG total.</param>
        /// <param name="msgIndex">Index of the MSG.</param>
        /// <param name="opCode">The op code.</param>
        internal MessageHeader(Version protocolVersion, Version deviceContractVersion, uint msgId,
                        uint msgTotal, uint msgIndex, uint opCode, bool hasLegacyParameterVersion)
        {
            this.protocolVersion = protocolVersion;
            this.deviceContractVersion = deviceContractVersion;
            MultiPartId = msgId;
            MultiPartTotal = msgTotal;
            MultiPartIndex = msgIndex;
            this.opCode = opCode;
            this.hasLegacyParameterVersion = hasLegacyParameterVersion;
        }

        /// <summary>
        /// Builds a single-part header; zero multi-part fields make ProcessMessagePayload decode
        /// the message at once.
        /// </summary>
        internal MessageHeader(Version protocolVersion, Version deviceContractVersion, uint opCode, bool hasLegacyParameterVersion)
            : this(protocolVersion, deviceContractVersion, 0, 0, 0, opCode, hasLegacyParameterVersion)
        {
        }

        /// <summary>
        /// Reads the header in wire order from the reader's current position.
        /// hasLegacyParameterVersion stays false here.
        /// </summary>
        internal MessageHeader(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);

            protocolVersion = VectorInvokerActivityQueue.FindStore(reader.ReadUInt32BigEndian());
            // The contract version word is present only for protocol versions with device contract
            // versioning; otherwise Version.None is used.
            var containsDeviceContractVersion = ProtocolVersioning.VersionHasDeviceContractVersioning(ProtocolVersion);
            deviceContractVersion = Version.None;

            if (containsDeviceContractVersion)
            {
                deviceContractVersion = VectorInvokerActivityQueue.FindStore(reader.ReadUInt32BigEndian());
            }

            MultiPartId = reader.ReadUInt32BigEndian();
            MultiPartTotal = reader.ReadUInt32BigEndian();
            MultiPartIndex = reader.ReadUInt32BigEndian();
            opCode = reader.ReadUInt32BigEndian();
        }

        internal Version ProtocolVersion
        {
            get { return protocolVersion; }
        }

        internal Version DeviceContractVersion
        {
            get { return deviceContractVersion; }
        }

        internal uint MultiPartId
        {
            get { return multiPartId; } set { multiPartId = value; }
        }

        internal uint MultiPartTotal
        {
            get { return multiPartTotal; } set { multiPartTotal = value; }
        }

        internal uint MultiPartIndex
        {
            get { return multiPartIndex; } set { multiPartIndex = value; }
        }

        internal uint OpCode
        {
            get { return opCode; }
        }

        internal bool HasLegacyParameterVersion
        {
            get { return hasLegacyParameterVersion; }
        }

        internal uint SizeInWords
        {
            // Matches the number of words Words yields: 6 with the flag set, and 5 without it.
            get { return HasLegacyParameterVersion ? 6u : 5u; }
        }

        internal IEnumerable<uint> Words
        {
            get
            {
                // Emits the header words in wire order for building outgoing messages.
                yield return VectorInvokerActivityQueue.PublishDeployment(ProtocolVersion);
                if (HasLegacyParameterVersion)
                {
                    yield return VectorInvokerActivityQueue.PublishDeployment(DeviceContractVersion);
                }
                yield return MultiPartId;
                yield return MultiPartTotal;
                yield return MultiPartIndex;
                yield return OpCode;
            }
        }
    }

    /// <summary>
    /// Holds one parameter block's header: the id, an optional legacy version word, an optional
    /// result code, the size in words and an optional checksum.
    /// </summary>
    class ParameterHeader
    {
        private const uint LegacyParameterVersion = 1;
        private readonly ParameterId parameterId;
        private readonly ResultCode resultCode;
        private readonly uint size;
        private readonly uint checksum;
        private readonly bool hasLegacyParameterVersion;

        internal ParameterHeader(ParameterId parameterId, ResultCode resultCode, uint size,
                                 uint checksum, bool hasLegacyParameterVersion)
        {
            this.parameterId = parameterId;
            this.resultCode = resultCode;
            this.size = size;
            this.checksum = checksum;
            this.hasLegacyParameterVersion = hasLegacyParameterVersion;
        }

        internal ParameterHeader(ParameterId parameterId, uint size, uint checksum, bool hasLegacyParameterVersion)
            : this(parameterId, 0, size, checksum, hasLegacyParameterVersion)
        {
        }

        /// <summary>
        /// Reads the header at the reader's position. The lastPartOfAggregate flag comes from
        /// DecodeParameters and suppresses the result-code and checksum words.
        /// </summary>
        internal ParameterHeader(BinaryReader reader, Version protocolVersion,
                                 Operation operation, bool lastPartOfAggregate)
        {
            PriroraAssert.Assert(reader != null);

            parameterId = (ParameterId)reader.ReadUInt32BigEndian();
            var defaultResult = (int)((operation as ParameterOperation)?.DefaultResult ?? 0);
            // Aggregate mode applies unless DefaultResult is 3 and the id is 0. For example, with
            // lastPartOfAggregate true and id 5, no result code or checksum is read.
            var lastPartOfAggregateParameter = !((defaultResult == 3)
                                                && ParameterId == (ParameterId)0) && lastPartOfAggregate;

            hasLegacyParameterVersion = ProtocolVersioning.VersionHasLegacyParameterVersioning(protocolVersion);

            if (HasLegacyParameterVersion)
            {
                // The legacy version word is skipped without being checked.
                reader.BaseStream.Seek(sizeof(uint), SeekOrigin.Current);
            }

            resultCode = 0;
            if ((operation as ParameterOperation)?.ContainsResultCode == true && !lastPartOfAggregateParameter)
            {
                resultCode = (ResultCode)reader.ReadUInt32BigEndian();
            }

            size = reader.ReadUInt32BigEndian();
            // In aggregate mode the checksum is 0, and DecodeParameters skips verification for
            // those data blocks.
            checksum = lastPartOfAggregateParameter ? 0 : reader.ReadUInt32BigEndian();
        }

        internal ParameterId ParameterId
        {
            get { return parameterId; }
        }

        internal ResultCode ResultCode
        {
            get { return resultCode; }
        }

        internal uint Size
        {
            get { return size; }
        }

        internal uint Checksum
        {
            get { return checksum; }
        }

        internal bool HasLegacyParameterVersion
        {
            get { return hasLegacyParameterVersion; }
        }

        internal IEnumerable<uint> Words
        {
            get
            {
                // Emits the header words in wire order; the constant 1 stands in the legacy
                // version slot, and the result code is never emitted.
                yield return (uint)ParameterId;
                if (HasLegacyParameterVersion)
                {
                    yield return LegacyParameterVersion;
                }
                yield return Size;
                yield return Checksum;
            }
        }
    }
}
