/*
 * Reads and writes the fixed 32-bit fields at the start of a message. They are the protocol
 * version, then a messaging version only when that protocol version has device contract
 * versioning, then multipart id, multipart total, opcode and session id. GetHeaderLength gives
 * that field count, ToUInt32s yields the fields in that order, and ReadHeader consumes them
 * big-endian from a ByteStream over the payload.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;

    using SolteRen.ConMon;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Streaming;

    using Version = PRIRORA.WelveZo.Version;

    /// <summary>
    /// Convenient extension methods
    /// </summary>
    static class MessageHeaderSerialization
    {
        /// <summary>
        /// Counts 32-bit words, not bytes: 6 with the messaging version word, 5 without.
        /// </summary>
        public static UInt16 GetHeaderLength(Version version)
        {
            if (version.VersionHasDeviceContractVersioning())
            {
                return 6;
            }

            return 5;
        }

        public static IEnumerable<uint> ToUInt32s(this IncomingMessageHeader header)
        {
            yield return header.protocolVersion.ToUInt32();

            if (header.protocolVersion.VersionHasDeviceContractVersioning())
            {
                yield return header.messagingVersion.ToUInt32();
            }

            yield return header.multiPartId;
            yield return header.multiPartTotal;
            yield return header.opCode;
            yield return header.sessionId;
        }

        /// <summary>
        /// On success the returned stream has already yielded the header bytes, so the caller reads
        /// the body from it; an empty payload gives null for both the header and the stream.
        /// </summary>
        public static IncomingMessageHeader ReadHeader(MessagePayload payload, out ByteStream stream)
        {
            if (payload.Length < 1)
            {
                // Message structure is invalid
                stream = null;
                return null;
            }

            stream = new ByteStream(payload.Data, (uint) payload.Length);

            Boolean success;
            IncomingMessageHeader f = ReadHeader(stream, out success);

            // An incomprehensible version still returns a header carrying that version, but the
            // stream is disposed and handed back as null.
            if (success == false)
            {
                stream.Dispose();
                stream = null;
            }

            return f;
        }

        static IncomingMessageHeader ReadHeader(IEnumerator<byte> byteEnumerator, out Boolean success)
        {
            /* Mustn't call this method without checking the enumerable is not empty
             */
            try
            {
                // The version word is read first because it decides whether the messaging version
                // word follows; for an incomprehensible version nothing more is read.
                Version incomingVersion = VersionSerialization.ToVersion(byteEnumerator.ReadUInt32());

                if (incomingVersion.VersionIsComprehensible() == false)
                {
                    success = false;
                    return new IncomingMessageHeader(incomingVersion);
                }

                Version messagingVersion = Version.None;

                if (incomingVersion.VersionHasDeviceContractVersioning())
                {
                    messagingVersion = VersionSerialization.ToVersion(byteEnumerator.ReadUInt32());
                }

                UInt32 id = byteEnumerator.ReadUInt32();
                UInt32 total = byteEnumerator.ReadUInt32();
                UInt32 opCode = byteEnumerator.ReadUInt32();
                UInt32 sessionId = byteEnumerator.ReadUInt32();

                success = true;

                return new IncomingMessageHeader(incomingVersion, messagingVersion, new MultiPartMessagingId(id, total), opCode, sessionId);
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException("Enumerator yields insufficient amount of data", "byteEnumerator", e);
            }
        }
    }
}
