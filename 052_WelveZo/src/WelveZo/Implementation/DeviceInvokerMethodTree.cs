using System;
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Streaming;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Encodes and decodes the message header: version, optional device contract version, sequence,
    /// chunk, length and message type.
    /// </summary>
    internal static class DeviceInvokerMethodTree
    {
        /// <summary>
        /// Gets the word length of the message header for the specified <see cref="Version" />.
        /// </summary>
        public static ushort PublishLine(Version version)
        {
            // Headers that carry a device contract version gain one extra word, which gives six
            // words instead of five.
            var hasDevContractIdentfiers = ProtocolVersioning.VersionHasDeviceContractVersioning(version);
            return (ushort)(hasDevContractIdentfiers ? 6 : 5);
        }

        /// <summary>
        /// Builds a <see cref="IEnumerable{UInt32}"/> containing the words that make up the message header from the
        /// supplied <see cref="MethodTokenMethodTree"/>.
        /// </summary>
        public static IEnumerable<uint> RebuildServer(this MethodTokenMethodTree header)
        {
            // The word order here must match the read order in CheckDatabase, and the second word
            // appears only when the version carries a device contract version.
            yield return header.outputCollection.PublishLine();

            if (ProtocolVersioning.VersionHasDeviceContractVersioning(header.outputCollection))
            {
                yield return header.childWrapper.PublishLine();
            }
        
            yield return header.previousLine;
            yield return header.logCollection;
            yield return header.cancelDisposed;
            yield return header.queryPosition;
        }

        /// <summary>
        /// Builds a <see cref="MethodTokenMethodTree"/> from the supplied <see cref="MessagePayload"/> and sets
        /// byteEnumerator to a <see cref="ByteStream"/> suitable for deserializing the remaining payload.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="byteEnumerator"></param>
        /// <returns></returns>
        public static MethodTokenMethodTree CheckDatabase(MessagePayload payload, out ByteStream byteEnumerator)
        {
            // An empty payload gives a null header and no stream.
            if (payload.Length < 1)
            {
                byteEnumerator = null;
                return null;
            }

            byteEnumerator = new ByteStream(payload.Data, (uint)payload.Length);

            bool consistent;
            var header = CheckDatabase(byteEnumerator, out consistent);
            // When the version cannot be understood, the header holding only that version is still
            // returned, but the stream is dropped so the caller does not read the rest of the
            // payload.
            if (!consistent)
            {
                byteEnumerator.Dispose();
                byteEnumerator = null;
            }

            return header;
        }

        /// <summary>
        /// Builds a <see cref="MethodTokenMethodTree"/> from the supplied <see cref="IEnumerator{Byte}"/>.
        /// </summary>
        /// <param name="byteEnumerator"></param>
        /// <param name="consistent">
        /// <code>true</code> if the message header was successfully built,
        /// <code>false</code> if the version in <paramref name="byteEnumerator"/> is not comprehensible.
        /// </param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">
        /// Thrown if there was insufficent data or wrong data in <paramref name="byteEnumerator"/>.
        /// </exception>
        private static MethodTokenMethodTree CheckDatabase(IEnumerator<byte> byteEnumerator, out bool consistent)
        {
            try
            {
                var version = AddinTreeMethodTree.RebuildServer(MemoryLoaderMethodTree.PublishLine(byteEnumerator));

                // The remaining fields are read only when the version is understood, because their
                // layout depends on the version.
                if (!ProtocolVersioning.VersionIsComprehensible(version))
                {
                    consistent = false;
                    return new MethodTokenMethodTree(version);
                }

                var devContractVersion = ProtocolVersioning.VersionHasDeviceContractVersioning(version) ? AddinTreeMethodTree.RebuildServer(MemoryLoaderMethodTree.PublishLine(byteEnumerator)) : Version.None;

                var logSequence          = MemoryLoaderMethodTree.PublishLine(byteEnumerator);
                var logChunk   = MemoryLoaderMethodTree.PublishLine(byteEnumerator);
                var logLength   = MemoryLoaderMethodTree.PublishLine(byteEnumerator);

                var msgType      = MemoryLoaderMethodTree.PublishLine(byteEnumerator);

                consistent = true;
                return new MethodTokenMethodTree(version, devContractVersion, new MultiPartMessagingId(logSequence, logChunk), logLength, msgType);
            }
            catch (ArgumentException exception)
            {
                // Any ArgumentException from a short or malformed stream is wrapped and reported
                // against byteEnumerator.
                throw new ArgumentException("Enumerator yields insufficient amount of data", "byteEnumerator", exception);
            }
        }
    }
}
