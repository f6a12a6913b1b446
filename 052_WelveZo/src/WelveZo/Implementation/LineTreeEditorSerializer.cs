/*
 * Turns a received message payload into an Instruction for its source device. CloseBookmark reads
 * the header, rejects incomprehensible protocol versions and unknown opcodes, then either decodes
 * the body at once or, for multi-part messages, stores each part in a per-device assembler under a
 * lock and decodes only once that assembler reports PublishSelection. Decoding walks the body
 * section by section, verifies checksums, and groups the decoded ParameterData by parameter id.
 * All callers share the one lazily created instance exposed by UncheckStream.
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

namespace PRIRORA.WelveZo.Implementation {
    class LineTreeEditorSerializer {
        /// <summary>
        /// Pending multi-part assemblers per source device. A device's entry is removed once its
        /// list becomes empty, and the dictionary is only touched under the containerDisposed lock.
        /// </summary>
        readonly Dictionary<DeviceId, List<FileListEditorSerializer>> cancelAvailable = new Dictionary<DeviceId, List<FileListEditorSerializer>>();
        /// <summary>
        /// Lock object that serializes access to cancelAvailable and its lists across calls on the
        /// shared instance.
        /// </summary>
        readonly object containerDisposed = new object();


        /// <summary>
        /// Private, so the Lazy below is the only way to obtain an instance.
        /// </summary>
        LineTreeEditorSerializer() { }

        static readonly Lazy<LineTreeEditorSerializer> parentUri = new Lazy<LineTreeEditorSerializer>(() => new LineTreeEditorSerializer());
        public static LineTreeEditorSerializer UncheckStream { get { return parentUri.Value; } }

        /// <summary>
        /// Forwards the message's body payload and its source device id to CloseBookmark.
        /// </summary>
        public Instruction LoadMenu(RxMessage parentUri, ChannelType cancelAvailable, ChannelDirection containerDisposed) {
            PriroraAssert.Assert(parentUri != null);
            return CloseBookmark(parentUri.Body.Payload, parentUri.Head.SourceDeviceId, cancelAvailable, containerDisposed);
        }

        /// <summary>
        /// Gives the count of trailing 32-bit words that hold a result code after each decoded
        /// value. It is 1 for a ParameterOperation whose ContainsResultCode is true, otherwise 0.
        /// </summary>
        uint GenerateAssembly(Operation parentUri) {
            return ((parentUri as ParameterOperation)?.ContainsResultCode ?? false) ? 1U : 0;
        }

        /// <summary>
        /// Channel number takes precedence over ownership domain. With neither, a plain
        /// ParameterData is built.
        /// </summary>
        ParameterData DisconnectPage(ParameterDereferencer parentUri, ResultCode cancelAvailable, object containerDisposed) {
            return parentUri.ChannelNumber.HasValue
                ? new ParameterChannelData(cancelAvailable, parentUri.ChannelNumber, containerDisposed)
                : parentUri.OwnershipDomain != null
                    ? new OwnershipDomainData(parentUri.OwnershipDomain, cancelAvailable, containerDisposed)
                    : new ParameterData(cancelAvailable, containerDisposed);
        }

        /// <summary>
        /// Reads the next cancelAvailable big-endian words, then seeks back by the same number of
        /// bytes so the caller's position is unchanged. It returns true when their checksum differs
        /// from containerDisposed. Negating the uint yields a long, so the backward offset stays
        /// negative.
        /// </summary>
        bool ViewServer(BinaryReader parentUri, uint cancelAvailable, uint containerDisposed) {
            uint[] j = new uint[cancelAvailable];
            for (int k = 0; k < cancelAvailable; k++) {
                j[k] = parentUri.ReadUInt32BigEndian();
            }
            parentUri.BaseStream.Seek(-cancelAvailable * 4, SeekOrigin.Current);
            return DatabaseHelperEditorSerializer.ChangeProcess(j) != containerDisposed;
        }

        Instruction ConnectDatabase(DeviceId parentUri, CommsContract cancelAvailable, Operation containerDisposed, params IEnumerable<byte>[] sessionPosition) {
            // Concatenates the parts in order into one read-only stream, so a reassembled
            // multi-part body decodes exactly like a single one.
            MemoryStream j = new MemoryStream(sessionPosition.SelectMany(part => part).ToArray(), false);
            BinaryReader k = new BinaryReader(j);
            // Operations that are not ParameterOperation get the default Result.
            Result l = (containerDisposed as ParameterOperation)?.DefaultResult ?? default(Result);
            Dictionary<ParameterId, List<ParameterData>> m = new Dictionary<ParameterId, List<ParameterData>>();
            bool n = false;
            while (j.Position < j.Length) {
                ResourceDesignerEditorSerializer p = new ResourceDesignerEditorSerializer(k, cancelAvailable.ProtocolVersion, containerDisposed, n);
                // Size counts 32-bit words. Oversized sections are rejected before ViewServer
                // allocates an array of Size words.
                if (p.Size > MessagePayload.MaxStaticSizeBytes * 4 * 100U) {
                    return new Instruction(parentUri, new Arguments(Result.DataAssumedCorrupt));
                }
                else {
                    // q marks an Update section with parameter id 0. After one is seen, n stays
                    // true for the rest of the body.
                    bool q = l == Result.Update && p.ParameterId == 0;
                    long r = j.Position + p.Size * 4;
                    // Once n is set, checksums are checked only on further q sections. Any checked
                    // mismatch aborts the whole message with BadChecksum.
                    if (!(!q & n) && ViewServer(k, p.Size, p.Checksum)) {
                    return new Instruction(parentUri, new Arguments(Result.BadChecksum));
                    }
                    else if (p.ParameterId.IsDefined()) {
                        // The list is created even when nothing is decoded, so the id still
                        // appears in the result with an empty collection.
                        if (!m.TryGetValue(p.ParameterId, out List<ParameterData> s)) {
                            s = new List<ParameterData>();
                            m.Add(p.ParameterId, s);
                        }

                        if (((containerDisposed as ParameterOperation)?.ContainsParameterData ?? true) && !q) {
                            TypeCodec t = StubInfoEditorSerializer.UncheckStream.GenerateAssembly(p.ParameterId);
                            // A section may hold several values; decoding repeats until the
                            // section end r is reached.
                            while (j.Position < r) {
                                ResultCode u = p.ResultCode;
                                ParameterDereferencer v = new ParameterDereferencer(k, p.ParameterId);
                                object w = null;
                                // Example: with r at 100 and the position at 60 after the
                                // dereferencer, 10 words remain. With a result code included, 9 of
                                // them go to Decode.
                                uint x = (uint)(r - j.Position) / 4 - GenerateAssembly(containerDisposed);
                                w = t.Decode(k, x);
                                if ((containerDisposed as ParameterOperation)?.ContainsResultCode ?? false) {
                                    u = (ResultCode)k.ReadUInt32BigEndian();
                                }
                                s.Add(DisconnectPage(v, u, w));
                            }
                        }
                        else if (!q) {
                            // Data is not wanted, so the section body is skipped.
                            k.BaseStream.Seek(p.Size * 4, SeekOrigin.Current);
                        }
                    }
                    else {
                        // Sections with an undefined parameter id are skipped whole.
                        k.BaseStream.Seek(p.Size * 4, SeekOrigin.Current);
                    }
                    n |= q;
                }
            }
            // The CommsContract built from the header travels with the arguments.
            Arguments o = new Arguments(l, m.Select(pair => new ParameterStateCollection(pair.Key, pair.Value))) { CommsContract = cancelAvailable };
            return new Instruction(parentUri, o);
        }

        public Instruction CloseBookmark(MessagePayload parentUri, DeviceId cancelAvailable, ChannelType containerDisposed, ChannelDirection sessionPosition) {
            PriroraAssert.Assert(parentUri != null, "messagePayload is null");
            PriroraAssert.Assert(cancelAvailable != null, "deviceId is null");
            MemoryStream j = new MemoryStream(parentUri.Data, false);
            BinaryReader k = new BinaryReader(j);
            DiskTreeEditorSerializer header = new DiskTreeEditorSerializer(k);
            if (!ProtocolVersioning.VersionIsComprehensible(header.ProtocolVersion))
                return new Instruction(cancelAvailable, new Arguments(Result.UnsupportedProtocolVersion));
            Operation m;
            if (!OperationContainer.Instance.TryGetOperation(header.OpCode, out m))
                return new Instruction(cancelAvailable, new Arguments(Result.DataAssumedCorrupt));
            CommsContract n = new CommsContract(header.ProtocolVersion, header.DeviceContractVersion);
            // The body is everything after the header bytes consumed by DiskTreeEditorSerializer.
            IEnumerable<byte> o = parentUri.Data.Skip((int)j.Position);
            Instruction p = null;
            if (header.MultiPartTotal == 0) {
                p = ConnectDatabase(cancelAvailable, n, m, o);
            }
            else {
                lock (this.containerDisposed) {
                    if (!this.cancelAvailable.TryGetValue(cancelAvailable, out List<FileListEditorSerializer> s)) {
                        s = new List<FileListEditorSerializer>();
                        this.cancelAvailable.Add(cancelAvailable, s);
                    }

                    // Parts are matched by MultiPartId within the sending device only.
                    FileListEditorSerializer t = s.FirstOrDefault(part => part.MultiPartId == header.MultiPartId);
                    if (t == null) {
                        t = new FileListEditorSerializer(header.MultiPartId, header.MultiPartTotal);
                        s.Add(t);
                    }
                    t.UncheckStream(header.MultiPartIndex, o);
                    if (t.PublishSelection) {
                        p = ConnectDatabase(cancelAvailable, n, m, t.Bodies);
                        // The finished assembler is dropped so a later message reusing this
                        // MultiPartId starts fresh.
                        s.Remove<FileListEditorSerializer, object>(null, (part, state) => part.MultiPartId == header.MultiPartId);
                        if (!s.Any()) {
                            this.cancelAvailable.Remove(cancelAvailable);
                        }
                    }
                }
            }
            // Stays null while a multi-part message still lacks parts.
            return p;
        }

    }
}
