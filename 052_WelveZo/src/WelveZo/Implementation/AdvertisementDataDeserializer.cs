/*
 * Turns received message payloads into Instructions for upper layers. DeployMenu reads an
 * auxiliary header (protocol and device contract versions, multi-part id, total and index, op
 * code) with SolutionOptionsDirectoryManager. It then either decodes the remaining body at once or
 * buffers it in an ActivityHelperDirectoryManager under the source device and multi-part id until
 * every fragment has arrived. DeserializeCollections joins the bodies and walks them as a run of
 * method collections, each introduced by a MethodCollectionDirectoryManager header, checking sizes
 * and checksums and decoding values per parameter with a codec. Buffered fragments live in one
 * lazily created shared instance and are guarded by a single lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// This manages the directories for a single method collection.
    /// </summary>
    /// <remarks>Can be created for incoming and outgoing collections</remarks>
    internal class MethodCollectionDirectoryManager
    {
        #region ctors

        private const uint legacyParameterVersion = 1u;
        private readonly ParameterId parameterId;
        private readonly ResultCode resultCode;
        private readonly uint size;
        private readonly uint checksum;
        private readonly bool hasLegacyParameterVersion;

        internal MethodCollectionDirectoryManager(ParameterId parameterId, ResultCode resultCode,
                                                   uint size, uint checksum, bool hasLegacyParameterVersion)
        {
            this.parameterId = parameterId;
            this.resultCode = resultCode;
            this.size = size;
            this.checksum = checksum;
            this.hasLegacyParameterVersion = hasLegacyParameterVersion;
        }

        /// <summary>
        /// Same as the full constructor with the result code fixed to ResultCode.None.
        /// </summary>
        internal MethodCollectionDirectoryManager(ParameterId parameterId,
                                                   uint size, uint checksum,
                                                   bool hasLegacyParameterVersion)
            : this(parameterId, ResultCode.None, size, checksum, hasLegacyParameterVersion)
        {
        }
        
        /// <summary>
        /// Reads a header from the reader's current position as big-endian 32-bit words, in order:
        /// parameter id, an optional skipped legacy version word, an optional result code, the size
        /// in words and an optional checksum. Which optional words are present depends on the
        /// protocol version, the operation and whether an index collection came earlier in the same
        /// stream.
        /// </summary>
        internal MethodCollectionDirectoryManager(BinaryReader reader,
                                                   Version protocolVersion,
                                                   Operation operation,
                                                   bool followsIndexCollection)
        {
            PriroraAssert.Assert(reader != null);

            this.parameterId = (ParameterId)reader.ReadUInt32BigEndian();
            // A header is short when an index collection has already been seen and this one is not
            // itself an index collection (Update default result with NewCaptionIndex); short
            // headers carry no result code and no checksum. A missing or non-parameter operation
            // counts as default result 0.
            bool isShortHeader = !((Result)((operation as ParameterOperation)?.DefaultResult ?? 0) == Result.Update &&
                                   ParameterId == ParameterId.NewCaptionIndex) &&
                                 followsIndexCollection;

            this.hasLegacyParameterVersion = ProtocolVersioning.VersionHasLegacyParameterVersioning(protocolVersion);
            // Legacy versioning puts one version word after the id; it is skipped rather than
            // stored, moving the stream 4 bytes forward.
            if (HasLegacyParameterVersion) reader.BaseStream.Seek(4, SeekOrigin.Current);

            this.resultCode = ResultCode.None;
            // The result code word exists only when the operation carries result codes and the
            // header is not short.
            if (((operation as ParameterOperation)?.ContainsResultCode ?? false) && !isShortHeader)
                this.resultCode = (ResultCode)reader.ReadUInt32BigEndian();

            this.size = reader.ReadUInt32BigEndian();
            // Short headers get checksum 0, and DeserializeCollections does not check them.
            this.checksum = isShortHeader ? 0 : reader.ReadUInt32BigEndian();
        }

        #endregion

        internal ParameterId ParameterId { get { return parameterId; } }
        internal ResultCode ResultCode { get { return resultCode; } }
        internal uint Size { get { return size; } }
        internal uint Checksum { get { return checksum; } }
        internal bool HasLegacyParameterVersion { get { return hasLegacyParameterVersion; } }

        /// <summary>
        /// Yields the header as words in read order without any result code: id, the fixed legacy
        /// version 1 when legacy versioning applies, size and checksum, so four words with legacy
        /// versioning and three without.
        /// </summary>
        internal IEnumerable<uint> SaveReference
        {
            get
            {
                yield return (uint)ParameterId;

                if (HasLegacyParameterVersion)
                    yield return 1; //Legacy parameter version number, not used.

                yield return size;
                yield return Checksum;
            }
        }
    }

    /// <summary>
    /// This manages the directories for an auxiliary information collection.
    /// </summary>
    /// <remarks>Can be created for incoming and outgoing collections</remarks>
    internal class SolutionOptionsDirectoryManager
    {
        #region member fields

        private readonly Version protocolVersion;
        private readonly Version deviceContractVersion;

        /// <summary>
        /// Multi-part values can be changed after construction; a total of 0 marks a message that
        /// is not split, which is how DeployMenu treats it.
        /// </summary>
        private uint multiPartId;
        private uint multiPartTotal;
        private uint multiPartIndex;

        private readonly uint opCode;

        private readonly bool hasLegacyParameterVersion;

        #endregion

        #region ctors

        internal SolutionOptionsDirectoryManager(Version protocolVersion,
                                                   Version deviceContractVersion,
                                                   uint multiPartId,
                                                   uint multiPartTotal,
                                                   uint multiPartIndex,
                                                   uint opCode,
                                                   bool hasLegacyParameterVersion)
        {
            this.protocolVersion = protocolVersion;
            this.deviceContractVersion = deviceContractVersion;
            this.MultiPartId = multiPartId;
            this.MultiPartTotal = multiPartTotal;
            this.MultiPartIndex = multiPartIndex;
            this.opCode = opCode;
            this.hasLegacyParameterVersion = hasLegacyParameterVersion;
        }

        internal SolutionOptionsDirectoryManager(Version protocolVersion,
                                                   Version deviceContractVersion,
                                                   uint opCode,
                                                   bool hasLegacyParameterVersion)
            : this(protocolVersion, deviceContractVersion, 0, 0, 0, opCode, hasLegacyParameterVersion)
        {
        }
        
        /// <summary>
        /// Reads the auxiliary header: protocol version, then a device contract version only when
        /// that protocol version supports it, then multi-part id, total, index and op code, each a
        /// big-endian 32-bit word. Both versions pass through
        /// ActionSiteDirectoryManager.ReplaceDomain, and the stream is left at the start of the
        /// body.
        /// </summary>
        internal SolutionOptionsDirectoryManager(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);

            this.protocolVersion = ActionSiteDirectoryManager.ReplaceDomain(reader.ReadUInt32BigEndian());

            bool hasDeviceContractVersion = ProtocolVersioning.VersionHasDeviceContractVersioning(ProtocolVersion);

            // Version.None stands for protocols without device contract versioning.
            this.deviceContractVersion = Version.None;
            if (hasDeviceContractVersion)
                this.deviceContractVersion = ActionSiteDirectoryManager.ReplaceDomain(reader.ReadUInt32BigEndian());

            this.MultiPartId = reader.ReadUInt32BigEndian();
            this.MultiPartTotal = reader.ReadUInt32BigEndian();
            this.MultiPartIndex = reader.ReadUInt32BigEndian();
            this.opCode = reader.ReadUInt32BigEndian();
        }

        #endregion

        internal Version ProtocolVersion { get { return protocolVersion; } }
        internal Version DeviceContractVersion { get { return deviceContractVersion; } }
        internal uint MultiPartId { get { return multiPartId; } set { multiPartId = value; } }
        internal uint MultiPartTotal { get { return multiPartTotal; } set { multiPartTotal = value; } }
        internal uint MultiPartIndex { get { return multiPartIndex; } set { multiPartIndex = value; } }
        internal uint OpCode { get { return opCode; } }
        internal bool HasLegacyParameterVersion { get { return hasLegacyParameterVersion; } }
        /// <summary>
        /// Count of words ShowSymbol yields: six when HasLegacyParameterVersion adds the device
        /// contract version word, five otherwise.
        /// </summary>
        internal uint DetachPackage { get { return HasLegacyParameterVersion ? 6u : 5u; } }

        /// <summary>
        /// Yields the header words with each version mapped through
        /// ActionSiteDirectoryManager.AttachComponent; the device contract version appears only
        /// when HasLegacyParameterVersion is true.
        /// </summary>
        internal IEnumerable<uint> ShowSymbol
        {
            get
            {
                yield return ActionSiteDirectoryManager.AttachComponent(ProtocolVersion);

                if (HasLegacyParameterVersion)
                    yield return ActionSiteDirectoryManager.AttachComponent(DeviceContractVersion);

                yield return MultiPartId;
                yield return MultiPartTotal;
                yield return MultiPartIndex;
                yield return OpCode;
            }
        }
    }

    /// <summary>
    /// Collects together a number of auxiliary information collection messages to create a large data blob.
    /// </summary>
    internal class ActivityHelperDirectoryManager
    {
        private readonly uint multiPartId;
        /// <summary>
        /// One slot per fragment index; a null slot is a fragment not yet received.
        /// </summary>
        private readonly IEnumerable<byte>[] bodies;

        internal ActivityHelperDirectoryManager(uint multiPartId, uint multiPartTotal)
        {
            this.multiPartId = multiPartId;
            // multiPartTotal sets the slot count once, so a collection keeps the total given by
            // the fragment that created it.
            this.bodies = new IEnumerable<byte>[multiPartTotal];
        }

        internal uint MultiPartId { get { return multiPartId; } }
        internal IEnumerable<byte>[] Bodies { get { return bodies; } }

        /// <summary>
        /// True once every slot is filled; DeployMenu never creates a collection with total 0,
        /// which would be complete at once.
        /// </summary>
        internal bool ConnectToolbox { get { return Bodies.All(body => body != null); } }

        internal void SortStore(uint index, IEnumerable<byte> body)
        {
            // Out-of-range indexes are ignored and the first body stored for an index wins, so a
            // repeated fragment cannot replace an earlier one.
            if (index < Bodies.Length && Bodies[index] == null) Bodies[index] = body;
        }
    }

    /// <summary>
    /// This deserializes incoming collections and messages state into state instructions that can be forwarded to the upper layers.
    /// </summary>
    internal class TemplateListDirectoryManager
    {
        #region member fields

        /// <summary>
        /// Single shared instance, created on first access of SortStore.
        /// </summary>
        private static readonly Lazy<TemplateListDirectoryManager> instance = new Lazy<TemplateListDirectoryManager>(() => new TemplateListDirectoryManager());
        
        /// <summary>
        /// Fragments of multi-part messages still being assembled, per source device and then per
        /// multi-part id; entries are removed once their message completes.
        /// </summary>
        private readonly Dictionary<DeviceId, List<ActivityHelperDirectoryManager>> pendingCollections = new Dictionary<DeviceId, List<ActivityHelperDirectoryManager>>();
        /// <summary>
        /// Guards every read and write of pendingCollections in DeployMenu.
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion

        #region exposed interface

        private TemplateListDirectoryManager() { }

        public static TemplateListDirectoryManager SortStore => instance.Value;

        /// <summary>
        /// Decodes a received message using its payload and the source device id from its head.
        /// </summary>
        public Instruction DisconnectEditor(RxMessage message, ChannelType channelType, ChannelDirection channelDirection)
        {
            PriroraAssert.Assert(message != null);

            return DeployMenu(message.Body.Payload, message.Head.SourceDeviceId, channelType, channelDirection);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Number of result code words that follow each decoded value: 1 when the operation carries
        /// result codes, otherwise 0, including when no parameter operation is known.
        /// </summary>
        private uint GetResultCodeWordCount(Operation operation)
        {
            if (!((operation as ParameterOperation)?.ContainsResultCode ?? false)) return 0;
            return 1;
        }

        /// <summary>
        /// Chooses the wrapper by what the dereferencer holds: a channel number takes precedence
        /// over an ownership domain, and with neither the value gets plain ParameterData.
        /// </summary>
        private ParameterData CreateParameterData(ParameterDereferencer dereferencer, ResultCode resultCode, object value)
        {
            if (dereferencer.ChannelNumber.HasValue) return new ParameterChannelData(resultCode, dereferencer.ChannelNumber, value);
            if (dereferencer.OwnershipDomain != null) return new OwnershipDomainData(dereferencer.OwnershipDomain, resultCode, value);
            return new ParameterData(resultCode, value);
        }

        /// <summary>
        /// Peeks size words, computes their checksum with
        /// PathProviderDirectoryManager.AttachComponent and seeks back size*4 bytes so the caller
        /// reads the same words again; for size 3 it reads 12 bytes and rewinds 12.
        /// </summary>
        private bool IsChecksumBad(BinaryReader reader, uint size, uint checksum)
        {
            uint[] words = new uint[size];

            for (int i = 0; i < size; i++)
                words[i] = reader.ReadUInt32BigEndian();

            reader.BaseStream.Seek(-(size * 4), SeekOrigin.Current);
            return PathProviderDirectoryManager.AttachComponent(words) != checksum;
        }

        /// <summary>
        /// Treats the joined fragments as one stream and reads method collections until it ends,
        /// grouping decoded values by parameter id. Returns early with DataAssumedCorrupt or
        /// BadChecksum on the first bad collection, dropping values decoded so far; otherwise
        /// returns the operation's default result with one ParameterStateCollection per parameter
        /// id seen.
        /// </summary>
        private Instruction DeserializeCollections(DeviceId deviceId, CommsContract commsContract, Operation operation, params IEnumerable<byte>[] bodies)
        {
            //Setup
            MemoryStream stream = new MemoryStream(bodies.SelectMany(e => e).ToArray(), false);
            BinaryReader reader = new BinaryReader(stream);
            // Without a parameter operation the default result is 0.
            Result result = (Result)((operation as ParameterOperation)?.DefaultResult ?? 0);
            Dictionary<ParameterId, List<ParameterData>> states = new Dictionary<ParameterId, List<ParameterData>>();
            // Set after the first index collection and never cleared, so every later non-index
            // header is read in short form.
            bool followsIndexCollection = false;

            while (stream.Position < stream.Length)
            {
                //Extract out separate method collections from the stream until all data is processed.
                MethodCollectionDirectoryManager header = new MethodCollectionDirectoryManager(reader, commsContract.ProtocolVersion, operation, followsIndexCollection);

                //Detect and return error if we see absurdly large methods.
                if (header.Size > (MessagePayload.MaxStaticSizeBytes * 4 * 100))
                {
                    return new Instruction(deviceId,
                                            new Arguments(Result.DataAssumedCorrupt));
                }
                
                // An index collection is a NewCaptionIndex collection under an Update result.
                bool isIndexCollection = (result == Result.Update) && (header.ParameterId == ParameterId.NewCaptionIndex);
                // end marks where this collection's body stops; size counts 32-bit words, so 5
                // words put end 20 bytes past the header.
                long end = stream.Position + (header.Size * 4);

                // Short-header collections, non-index ones after an index collection, have no
                // checksum and are not checked; every other collection is checked before its
                // values are read.
                if (!(!isIndexCollection && followsIndexCollection) && IsChecksumBad(reader, header.Size, header.Checksum))
                {
                    return new Instruction(deviceId,
                                            new Arguments(Result.BadChecksum));
                }

                // Collections whose id is not defined in ParameterId are skipped whole by seeking
                // past size*4 bytes.
                if (header.ParameterId.IsDefined())
                {
                    // Each defined id gets a list even if nothing is decoded into it, so it still
                    // appears in the result.
                    if (!states.TryGetValue(header.ParameterId, out List<ParameterData> parameterStates))
                    {
                        parameterStates = new List<ParameterData>();
                        states.Add(header.ParameterId, parameterStates);
                    }

                    // Values are decoded only when the operation carries parameter data, or is not
                    // a known parameter operation, and this is not an index collection.
                    if ((((operation as ParameterOperation)?.ContainsParameterData) ?? true) && !isIndexCollection)
                    {
                        TypeCodec codec = ConfigSerializerDirectoryManager.SortStore.BatchBuildServer(header.ParameterId);
                        
                        // Decodes values one after another until the body's end; a
                        // ParameterDereferencer is built from the reader before each value and a
                        // result code word follows it when the operation carries them.
                        while (stream.Position < end)
                        {
                            // Without per-value result codes every value takes the header's result
                            // code.
                            ResultCode resultCode = header.ResultCode;
                            ParameterDereferencer dereferencer = new ParameterDereferencer(reader, header.ParameterId);
                            object value = null;
                            // Words left for the codec exclude the trailing result code: with 10
                            // words before end and result codes present, the codec gets 9.
                            uint remainingWords = ((uint)(end - stream.Position) / 4) - GetResultCodeWordCount(operation);

                            value = codec.Decode(reader, remainingWords);
                            if ((operation as ParameterOperation)?.ContainsResultCode ?? false) resultCode = (ResultCode)reader.ReadUInt32BigEndian();
                            parameterStates.Add(CreateParameterData(dereferencer, resultCode, value));
                        }
                    }
                    else if (!isIndexCollection) reader.BaseStream.Seek(header.Size * 4, SeekOrigin.Current);
                }
                else reader.BaseStream.Seek(header.Size * 4, SeekOrigin.Current);

                followsIndexCollection |= isIndexCollection;
            }

            Arguments arguments = new Arguments(result, states.Select(e => new ParameterStateCollection(e.Key, e.Value))) { CommsContract = commsContract };
            return new Instruction(deviceId, arguments);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Reads the auxiliary header, rejects protocol versions that are not comprehensible, and
        /// decodes the body at once or after reassembly. Returns null while a multi-part message is
        /// still incomplete, so callers must expect no instruction for most fragments.
        /// </summary>
        public Instruction DeployMenu(MessagePayload payload, DeviceId deviceId, ChannelType channelType, ChannelDirection channelDirection)
        {
            //Setup
            PriroraAssert.Assert(payload != null, "messagePayload is null");
            PriroraAssert.Assert((ByteArrayId)deviceId != null, "deviceId is null");

            MemoryStream stream = new MemoryStream(payload.Data, false);
            BinaryReader reader = new BinaryReader(stream);

            //Extract out the auxiliary message information
            SolutionOptionsDirectoryManager header = new SolutionOptionsDirectoryManager(reader);

            if (!ProtocolVersioning.VersionIsComprehensible(header.ProtocolVersion))
                return new Instruction(deviceId, new Arguments(Result.UnsupportedProtocolVersion));

            Operation operation;
            // If the op code is unknown, operation stays null and decoding falls back to the
            // defaults used for a missing parameter operation.
            OperationContainer.Instance.TryGetOperation(header.OpCode, out operation);
            CommsContract commsContract = new CommsContract(header.ProtocolVersion, header.DeviceContractVersion);
            // The body is every byte after the auxiliary header; Skip is lazy, so the bytes are
            // taken from payload.Data when the body is enumerated.
            IEnumerable<byte> body = payload.Data.Skip((int)stream.Position);
            Instruction instruction = null;

            //For single message collections, we just serialize it straight away.
            if (header.MultiPartTotal == 0) instruction = DeserializeCollections(deviceId, commsContract, operation, body);
            else
            {
                //For multi-message collections we have to keep track of separate collections
                //  that are being interleaved, serializing a collection once we have all of
                //  the message fragments.

                if (header.MultiPartIndex >= header.MultiPartTotal)
                    return new Instruction(deviceId, new Arguments(Result.DataAssumedCorrupt));

                lock (syncRoot)
                {
                    if (!pendingCollections.TryGetValue(deviceId, out List<ActivityHelperDirectoryManager> collections))
                    {
                        collections = new List<ActivityHelperDirectoryManager>();
                        pendingCollections.Add(deviceId, collections);
                    }

                    // Fragments are matched by multi-part id within the device, so several split
                    // messages from one device can be assembled at the same time.
                    ActivityHelperDirectoryManager collection = collections.FirstOrDefault(c => c.MultiPartId == header.MultiPartId);

                    if (collection == null)
                    {
                        collection = new ActivityHelperDirectoryManager(header.MultiPartId, header.MultiPartTotal);
                        collections.Add(collection);
                    }

                    // The collection keeps the total from the fragment that created it, so a later
                    // fragment claiming a larger total with an index past the existing slots is
                    // rejected here.
                    if (header.MultiPartIndex >= collection.Bodies.Length)
                        return new Instruction(deviceId, new Arguments(Result.DataAssumedCorrupt));

                    // A repeated index leaves the first stored body in place.
                    collection.SortStore(header.MultiPartIndex, body);

                    // Once all slots are filled the bodies are decoded in index order, whatever
                    // the arrival order; for total 3 with fragments arriving as 2, 0, 1 the first
                    // two calls return null and the third returns the decoded instruction.
                    if (collection.ConnectToolbox)
                    {
                        instruction = DeserializeCollections(deviceId, commsContract, operation, collection.Bodies);

                        //Clean up dictionaries, removing empty entries.
                        collections.Remove((object)null, (c, unused) => c.MultiPartId == header.MultiPartId);

                        // Drops the device entry when no other assembly for it remains, so
                        // pendingCollections keeps no empty lists.
                        if (!collections.Any()) pendingCollections.Remove(deviceId);
                    }
                }
            }

            return instruction;
        }
        #endregion
    }
}
