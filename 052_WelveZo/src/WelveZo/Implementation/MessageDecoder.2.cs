/*
 * Decodes received message payloads into Instruction objects. A MessageHeader is read first, and
 * the protocol version and opcode are checked. The body is then either decoded at once or, for
 * multi-part messages, stored per device until every fragment has arrived. DecodeBody walks the
 * ParameterHeader records, checks each checksum and uses the parameter's codec to turn the data
 * into ParameterData lists grouped by parameter ID. One shared instance holds the pending
 * fragments, and every access to them is guarded by a lock.
 */
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.IO;

namespace PRIRORA.WelveZo.Implementation
{
    class MessageDecoder
    {
        /// <summary>
        /// Lazy&lt;T&gt; with the default mode builds the single instance thread-safely on first
        /// access.
        /// </summary>
        private static readonly Lazy<MessageDecoder> instance = new Lazy<MessageDecoder>(() => new MessageDecoder());
        /// <summary>
        /// Holds incomplete multi-part messages across calls, keyed by source device. Entries are
        /// added and removed only under pendingLock.
        /// </summary>
        private readonly Dictionary<DeviceId, List<MultiPartMessage>> pendingMessages = new Dictionary<DeviceId, List<MultiPartMessage>>();
        private readonly object pendingLock = new object();

        private MessageDecoder()
        {
        }

        public static MessageDecoder Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Uses the source device ID from the message head as the instruction's device.
        /// </summary>
        public Instruction Decode(RxMessage message, ChannelType channelType, ChannelDirection channelDirection)
        {
            PriroraAssert.Assert(message != null);
            return DecodePayload(message.Body.Payload, message.Head.SourceDeviceId, channelType, channelDirection);
        }

        /// <summary>
        /// A ParameterOperation that carries result codes adds one trailing token per value. The
        /// decoder subtracts it from the tokens it gives the codec.
        /// </summary>
        private uint ResultCodeTokenCount(Operation operation)
        {
            return ((operation as ParameterOperation)?.ContainsResultCode ?? false) ? 1U : 0U;
        }

        /// <summary>
        /// A channel number takes precedence over an ownership domain. When neither is present,
        /// plain ParameterData is produced.
        /// </summary>
        private ParameterData CreateParameterData(ParameterDereferencer dereferencer, ResultCode resultCode, object value)
        {
            if (dereferencer.ChannelNumber.HasValue)
            {
                return new ParameterChannelData(resultCode, dereferencer.ChannelNumber, value);
            }

            if (dereferencer.OwnershipDomain != null)
            {
                return new OwnershipDomainData(dereferencer.OwnershipDomain, resultCode, value);
            }

            return new ParameterData(resultCode, value);
        }

        /// <summary>
        /// Reads the next size tokens to compute a checksum, then seeks back by size*4 bytes. This
        /// leaves the reader at the start of the parameter data, so decoding reads the same tokens
        /// again.
        /// </summary>
        private bool IsChecksumInvalid(BinaryReader reader, uint size, uint checksum)
        {
            uint[] tokens = new uint[size];

            for (int index = 0; index < size; index++)
            {
                tokens[index] = reader.ReadUInt32BigEndian();
            }

            reader.BaseStream.Seek(-size * 4, SeekOrigin.Current);
            return (ComponentStackOutlineAttribute.SearchActivity(tokens) != checksum);
        }

        /// <summary>
        /// Bodies are joined in the order given. For multi-part messages that is fragment-index
        /// order, so a parameter may span fragment boundaries.
        /// </summary>
        private Instruction DecodeBody(DeviceId deviceId, CommsContract commsContract, Operation operation, params IEnumerable<byte>[] bodies)
        {
            MemoryStream stream = new MemoryStream(bodies.SelectMany(body => body).ToArray(), false);
            BinaryReader reader = new BinaryReader(stream);
            // The result is fixed for the whole body. It comes from the operation's DefaultResult,
            // or is Success for other operation types.
            Result result = (operation as ParameterOperation)?.DefaultResult ?? Result.Success;
            
            Dictionary<ParameterId, List<ParameterData>> parameters = new Dictionary<ParameterId, List<ParameterData>>();

            // Once an undefined-ID update header is seen, this stays true for every later header
            // (see the |= at the end of the loop). It changes both how ParameterHeader reads its
            // fields and whether checksums are checked.
            bool followsUndefinedUpdate = false;

            while (stream.Position < stream.Length)
            {
                ParameterHeader header = new ParameterHeader(reader, commsContract.ProtocolVersion, operation, followsUndefinedUpdate);

              
                // An oversized declared size rejects the whole message as corrupt. This happens
                // before IsChecksumInvalid allocates a token array of that length.
                if (header.Size > MessagePayload.MaxStaticSizeBytes * 4 * 100)
                {
                    return new Instruction(deviceId, new Arguments(Result.DataAssumedCorrupt));
                }

                bool isUndefinedUpdate = (result == Result.Update && header.ParameterId == ParameterId.Undefined);
                // Sizes count 4-byte tokens, so a size of 3 ends 12 bytes after the header.
                long end = stream.Position + (header.Size * 4);

                // The checksum is skipped only for a header that follows an undefined update and
                // is not one itself. ParameterHeader reads no checksum for such headers and leaves
                // it at 0.
                if (!(!isUndefinedUpdate && followsUndefinedUpdate))
                {
                   

                    if (IsChecksumInvalid(reader, header.Size, header.Checksum))
                    {
                        return new Instruction(deviceId,
                            new Arguments(Result.BadChecksum));
                    }
                }

                // Headers with undefined IDs are not recorded; only their declared payload is
                // skipped.
                if (ParameterIdHelpers.IsDefined(header.ParameterId))
                {
                    // The list is created even when no values are decoded, so the parameter still
                    // appears in the result with an empty list.
                    if (!parameters.TryGetValue(header.ParameterId, out List<ParameterData> dataList))
                    {
                        dataList = new List<ParameterData>();
                        parameters.Add(header.ParameterId, dataList);
                    }

                    // Non-parameter operations are treated as carrying data.
                    if (((operation as ParameterOperation)?.ContainsParameterData ?? true) && !isUndefinedUpdate)
                    {
                        TypeCodec codec = StreamOutlineAttribute.AttachWindow.RegisterTreeNode(header.ParameterId);

                        // One parameter block may hold several values. Each value is a
                        // dereferencer, then the value, then an optional result code, repeated
                        // until the block's end.
                        while (stream.Position < end)
                        {
                            ResultCode resultCode = header.ResultCode;
                            // The dereferencer reads its own fields from the stream before the
                            // value.
                            ParameterDereferencer dereferencer = new ParameterDereferencer(reader, header.ParameterId);

                            object value = null;
                            // With 20 bytes left and result codes present, this gives 20/4 - 1 = 4
                            // tokens for the codec.
                            uint remainingTokens = (uint)(end - stream.Position) / 4 - ResultCodeTokenCount(operation);
                            value = codec.Decode(reader, remainingTokens);

                            if ((operation as ParameterOperation)?.ContainsResultCode ?? false)
                            {
                                resultCode = (ResultCode) reader.ReadUInt32BigEndian();
                            }

                            dataList.Add(CreateParameterData(dereferencer, resultCode, value));
                        }
                    }
                    else if (!isUndefinedUpdate)
                    {
                        // Skips the payload of a defined parameter whose data is not decoded.
                        reader.BaseStream.Seek(header.Size * 4, SeekOrigin.Current);
                    }
                }
                else
                {
                    reader.BaseStream.Seek(header.Size * 4, SeekOrigin.Current);
                }

                followsUndefinedUpdate |= isUndefinedUpdate;
            }

            // Each parameter ID becomes one ParameterStateCollection holding all values decoded
            // for it.
            Arguments arguments = new Arguments(result, parameters.Select(entry => new ParameterStateCollection(entry.Key, entry.Value)))
            {
                CommsContract = commsContract
            };


            return new Instruction(deviceId, arguments);
        }

        /// <summary>
        /// Returns an error instruction for an unsupported version, unknown opcode or bad fragment
        /// index. Returns null while a multi-part message is still incomplete, and the decoded
        /// instruction otherwise.
        /// </summary>
        public Instruction DecodePayload(MessagePayload payload, DeviceId deviceId, ChannelType channelType, ChannelDirection channelDirection)
        {
            PriroraAssert.Assert(payload != null, "messagePayload is null");
            PriroraAssert.Assert(deviceId != null, "deviceId is null");

            MemoryStream stream = new MemoryStream(payload.Data, false);
            BinaryReader reader = new BinaryReader(stream);
            // Reading the header advances the stream, so stream.Position afterwards marks where
            // the body starts.
            MessageHeader header = new MessageHeader(reader);

            if (!ProtocolVersioning.VersionIsComprehensible(header.ProtocolVersion))
            {
                return new Instruction(deviceId, new Arguments(Result.UnsupportedProtocolVersion));
            }

            Operation operation;
            if (!OperationContainer.Instance.TryGetOperation(header.OpCode, out operation))
            {
                return new Instruction(deviceId, new Arguments(Result.DataAssumedCorrupt));
            }

            CommsContract commsContract = new CommsContract(header.ProtocolVersion, header.DeviceContractVersion);

            // The body is everything in the payload after the header bytes.
            IEnumerable<byte> body = payload.Data.Skip((int)stream.Position);

            Instruction instruction = null;
            // A MultiPartTotal of 0 marks a single, unfragmented message.
            if (header.MultiPartTotal == 0)
            {
                instruction = DecodeBody(deviceId, commsContract, operation, body);
            }
            else
            {
                if (header.MultiPartIndex >= header.MultiPartTotal)
                {
                    return new Instruction(deviceId, new Arguments(Result.DataAssumedCorrupt));
                }

                // The lock covers lookup, insertion, completion and removal, so fragments for the
                // same message arriving on different threads are combined consistently.
                lock (this.pendingLock)
                {
                    if (!this.pendingMessages.TryGetValue(deviceId, out List<MultiPartMessage> pending))
                    {
                        pending = new List<MultiPartMessage>();
                        this.pendingMessages.Add(deviceId, pending);
                    }

                    // Fragments are matched by multi-part ID only within the same source device.
                    MultiPartMessage message = pending.FirstOrDefault(candidate => candidate.MultiPartId == header.MultiPartId);
                    if (message == null)
                    {
                        // The expected fragment count is taken from whichever fragment arrives
                        // first.
                        message = new MultiPartMessage(header.MultiPartId, header.MultiPartTotal);
                        pending.Add(message);
                    }

                    // Out-of-range, null or repeated fragment indexes are ignored by AddBody.
                    message.AddBody(header.MultiPartIndex, body);

                    if (message.IsComplete)
                    {
                        // The commsContract and operation used here come from the fragment that
                        // completed the message.
                        instruction = DecodeBody(deviceId, commsContract, operation, message.Bodies);
                        pending.Remove<MultiPartMessage, object>(null, (candidate, unused) => candidate.MultiPartId == header.MultiPartId);

                        // Removing a device's entry once its list is empty keeps the dictionary
                        // from growing with devices that have no pending messages.
                        if (!pending.Any())
                        {
                            this.pendingMessages.Remove(deviceId);
                        }
                    }
                }
            }

            return instruction;
        }
    }
}
