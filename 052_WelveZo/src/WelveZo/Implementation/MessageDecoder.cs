/*
 * Turns a received payload into an Instruction. The public Decode reads the MessageHeader, rejects
 * unknown protocol versions and opcodes, and builds a CommsContract from the header. It then
 * decodes the bytes after the header at once, or, for multi-part messages, buffers each body by
 * device and MultiPartId until the set is complete. DecodeInternal walks the joined bytes one
 * parameter header at a time and groups decoded ParameterData by ParameterId. The only shared
 * state is the buffered multi-part bodies in one lazily created instance, and _syncRoot guards
 * them.
 */
using SolteRen;
using SolteRen.ConMon;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using Result = PRIRORA.WelveZo.Implementation.Operations.Result;

namespace PRIRORA.WelveZo.Implementation
{
    internal class MessageDecoder
    {
        // Used to respond to MessagePayload instances composed for a single device.
        // Requires synchronization for duration of use.
        private readonly Dictionary
            <DeviceId, List<MultiPartMessage>> _messagePayloadProcessingContexts
                = new Dictionary<DeviceId, List<MultiPartMessage>>();

        /// <summary>
        /// Taken only on the multi-part path, so single-part decodes run without locking.
        /// </summary>
        private readonly object _syncRoot = new object();

        private MessageDecoder() { }

        /// <summary>
        /// Lazy gives one shared decoder, so multi-part bodies from every caller meet in the same
        /// buffers.
        /// </summary>
        private static readonly Lazy<MessageDecoder> messagingEngine =
            new Lazy<MessageDecoder>(() => new MessageDecoder()); 

        public static MessageDecoder Instance => messagingEngine.Value;

        /// <summary>
        /// Pulls the payload and source device id out of the RxMessage and delegates to the payload
        /// overload.
        /// </summary>
        public Instruction Decode(RxMessage message, ChannelType channelType, ChannelDirection channelDirection)
        {
            PriroraAssert.Assert(message != null);
            return Decode(message.Body.Payload, message.Head.SourceDeviceId, channelType, channelDirection);
        }

        /// <summary>
        /// Number of trailing words each entry holds after its state: 1 when a ParameterOperation
        /// carries a result code, else 0.
        /// </summary>
        private uint GetExpectedLength(Operation operation)
        {
            return ((operation is ParameterOperation && ((ParameterOperation)operation).ContainsResultCode)
                ? (uint)1
                : (uint)0);
        }

        /// <summary>
        /// A channel number takes precedence over an ownership domain; with neither, a plain
        /// ParameterData is returned.
        /// </summary>
        private ParameterData CreateParameterDataForParameterId(ParameterDereferencer dereferencer, 
            ResultCode resultCode, object state)
        {
            if (dereferencer.ChannelNumber != null)
            {
                return new ParameterChannelData(resultCode, dereferencer.ChannelNumber, state);
            }
            
            if (dereferencer.OwnershipDomain != null)
            {
                return new OwnershipDomainData(dereferencer.OwnershipDomain, resultCode, state);
            }

            return new ParameterData(resultCode, state);
        }

        /// <summary>
        /// Reads size big-endian words and then seeks back by size*4 bytes, so the caller still
        /// reads the body from its start; e.g. size 3 reads 12 bytes and rewinds 12.
        /// </summary>
        private bool IsChecksumValid(BinaryReader br, uint size, uint checksum)
        {
            uint[] praw = new uint[size];

            for (int i = 0; i < size; i++)
            {
                praw[i] = br.ReadUInt32BigEndian();
            }
                   
            br.BaseStream.Seek(-(size * 4), SeekOrigin.Current);

            return ChecksumExtensions.ComputeChecksum(praw) == checksum;
        }

        private Instruction DecodeInternal(DeviceId deviceId, CommsContract commsContract,
            Operation operation, params IEnumerable<byte>[] payloads)
        {
            MemoryStream msRx = new MemoryStream(payloads.SelectMany(payload => payload).ToArray(), false);
            BinaryReader br = new BinaryReader(msRx);

            ParameterOperation parameterOperation = operation as ParameterOperation;
            // The starting result is the operation's DefaultResult for a ParameterOperation,
            // otherwise the zero Result value.
            Result result = (Result) (operation is ParameterOperation ? parameterOperation.DefaultResult : 0);

            Dictionary<ParameterId, List<ParameterData>> parameters =
                new Dictionary<ParameterId, List<ParameterData>>();
            // Becomes true once a BulkStatus header is met under an Update result, and is handed
            // to each following ParameterHeader read.
            bool pastInstruction = false;

            while(msRx.Position < msRx.Length)
            {
                ParameterHeader paramInstruction = new ParameterHeader(br,
                    commsContract.ProtocolVersion, operation, pastInstruction);

                // A header that claims more than 100 × MaxStaticSizeBytes × 4 words aborts the
                // whole decode with DataAssumedCorrupt instead of reading that far.
                if (paramInstruction.Size > 
                    (MessagePayload.MaxStaticSizeBytes * sizeof(uint)) * 100)
                {
                    // Guard against bad payloads 
                    return new Instruction(deviceId,
                        new Arguments(Result.DataAssumedCorrupt));
                }

                // A default instruction has its checksum checked but its body is neither decoded
                // nor skipped in this loop.
                bool isDefaultInstruction = result == Result.Update &&
                                                   paramInstruction.ParameterId == ParameterId.BulkStatus;
                // Byte offset where this parameter's body ends; e.g. position 20 with Size 5 gives
                // 40.
                long heapPosition = msRx.Position + (paramInstruction.Size * sizeof(uint));
                // Checksums are verified for every header until pastInstruction is set, and after
                // that only for default instructions; any mismatch discards the whole instruction.
                if (isDefaultInstruction || !pastInstruction)
                {
                    if (IsChecksumValid(br, paramInstruction.Size, paramInstruction.Checksum) == false)
                    {
                        return new Instruction(deviceId,
                        new Arguments(Result.BadChecksum));
                    }
                }

                // The list is created on first sight of an id, so repeated headers for the same id
                // append to one collection.
                if (paramInstruction.ParameterId.IsDefined())
                {
                    List<ParameterData> list;

                    if (!parameters.TryGetValue(paramInstruction.ParameterId, out list))
                    {
                        list = new List<ParameterData>();
                        parameters.Add(paramInstruction.ParameterId, list);
                    }

                    if (((operation is ParameterOperation) ? ((ParameterOperation) operation).ContainsParameterData : true) &&
                        !isDefaultInstruction)
                    {
                        TypeCodec dataEncoder = TypeCodecRegistry.Instance.GetCodec(paramInstruction.ParameterId);

                        // Each pass reads one entry (dereferencing words, the codec-decoded state,
                        // then an optional result word) until the body end is reached.
                        while (msRx.Position < heapPosition)
                        {
                            // The header's result code applies unless the entry carries its own
                            // trailing result word.
                            ResultCode parameterResult = paramInstruction.ResultCode;

                            ParameterDereferencer parameterDereferencer = new ParameterDereferencer(br,
                                paramInstruction.ParameterId);

                            object state = null;

                            // Despite its name this is words left in the body; e.g. 6 words with a
                            // result code gives the codec 5 words to read.
                            var bytesLeft = (uint)(heapPosition - msRx.Position) / 4;
                            uint readThisManyRaw = bytesLeft - GetExpectedLength(operation);
                            state = dataEncoder.Decode(br, readThisManyRaw);

                            if ((operation is ParameterOperation && ((ParameterOperation)operation).ContainsResultCode))
                            {
                                parameterResult = (ResultCode) (int) br.ReadUInt32BigEndian();
                            }

                            list.Add(
                                CreateParameterDataForParameterId(
                                    parameterDereferencer,
                                    parameterResult,
                                    state));
                        }
                    }
                    else if (!isDefaultInstruction)
                    {
                        // Operations without parameter data skip the body so the next header is
                        // read from the right place.
                        br.BaseStream.Seek(paramInstruction.Size * sizeof(uint), SeekOrigin.Current);
                    }
                }
                else
                {
                    // Unknown PID, skip it.
                    br.BaseStream.Seek(paramInstruction.Size * sizeof(uint), SeekOrigin.Current);
                }

                // Once set, the flag stays set for the rest of the payload.
                pastInstruction |= isDefaultInstruction;
            }

            // One ParameterStateCollection is built per id in the dictionary, carrying the
            // header's CommsContract.
            var operationArguments = new Arguments(result,
                parameters.Select(pair => new ParameterStateCollection(pair.Key, pair.Value))){
                    CommsContract = commsContract
                };

            return new Instruction(deviceId, operationArguments);
        }

        public Instruction Decode(MessagePayload messagePayload, DeviceId deviceId, 
            ChannelType channelType, ChannelDirection channelDirection)
        {
            PriroraAssert.Assert(messagePayload != null, "messagePayload is null");
            PriroraAssert.Assert(deviceId != null, "deviceId is null");

            MemoryStream msRx = new MemoryStream(messagePayload.Data, false);
            BinaryReader br = new BinaryReader(msRx);

            MessageHeader header = new MessageHeader(br);

            // Unreadable versions and unknown opcodes return an Instruction with a failure result
            // rather than throwing.
            if (!ProtocolVersioning.VersionIsComprehensible(header.ProtocolVersion))
            {
                return new Instruction(deviceId,
                    new Arguments(Result.UnsupportedProtocolVersion));
            }

            if (!OperationContainer.Instance.TryGetOperation(header.OpCode, out var operation))
            {
                return new Instruction(deviceId,
                    new Arguments(Result.DataAssumedCorrupt));
            }

            CommsContract commsContract = 
                new CommsContract(header.ProtocolVersion, header.DeviceContractVersion);

            // Bytes after the header; for multi-part messages this is the per-part body that gets
            // buffered.
            IEnumerable<byte> remainingPayload = messagePayload.Data.Skip((int)msRx.Position);
            Instruction parsedInstruction = null;

            // A MultiPartTotal of zero marks a single-part message.
            if (header.MultiPartTotal == 0)
            {
                parsedInstruction = DecodeInternal(deviceId, commsContract, operation, remainingPayload);
            }
            else
            {
                lock (_syncRoot)
                {
                    // Multi-part message.
                    List<MultiPartMessage> context;
                    
                    // Buffers are kept per device and, within it, per MultiPartId, so interleaved
                    // multi-part messages from one device stay apart.
                    if(!_messagePayloadProcessingContexts.TryGetValue(deviceId, out context))
                    {
                        context = new List<MultiPartMessage>();
                        _messagePayloadProcessingContexts.Add(deviceId, context);
                    }

                    MultiPartMessage thisContext =
                        context.FirstOrDefault(ctx => ctx.MultiPartId == header.MultiPartId);

                    if(thisContext == null)
                    {
                        thisContext = new MultiPartMessage(
                            header.MultiPartId, header.MultiPartTotal);

                        context.Add(thisContext);
                    }

                    // When the set is complete is decided by MultiPartMessage from the indices and
                    // total it was given.
                    thisContext.AddBody(header.MultiPartIndex, remainingPayload);

                    if(thisContext.IsComplete)
                    {
                        // The joined bodies are decoded with the contract and operation read from
                        // the header of the part that completed the set.
                        parsedInstruction = DecodeInternal(deviceId, commsContract, operation, thisContext.Bodies);
                        // The finished set is dropped, and an empty device entry is removed so no
                        // empty lists build up.
                        context.RemoveAll((object)null, (ctx, ignored) => ctx.MultiPartId == header.MultiPartId);

                        if (!context.Any())
                        {
                            _messagePayloadProcessingContexts.Remove(deviceId);
                        }
                    }
                }
            }

            // Null while a multi-part message is still missing parts, so callers must expect null.
            return parsedInstruction;
        }
    }
}
