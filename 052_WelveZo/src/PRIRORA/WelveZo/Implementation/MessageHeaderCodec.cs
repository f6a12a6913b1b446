/*
 * Writes and reads the message header as 32-bit words. ToWords emits a version word, then a second
 * version word only when that version has device contract versioning, then four more words. Decode
 * reads the same layout from a payload's bytes through big-endian ReadWord, and GetHeaderWordCount
 * gives the matching length. The payload-level Decode also returns the ByteStream it read from, so
 * the caller can keep reading from it.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Streaming;

using MessagePayload = SolteRen.ConMon.MessagePayload;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class MessageHeaderCodec
    {
        public static UInt16 GetHeaderWordCount(Version version)
        {
            // With device contract versioning the count is 6, two version words plus four; without
            // it there are 5.
            return ProtocolVersioning.VersionHasDeviceContractVersioning(version) ? (UInt16)6 : (UInt16)5;
        }

        public static IEnumerable<UInt32> ToWords(this OptionsOptions header)
        {
            // This first version also decides whether the second version word is written, so both
            // sides pick the layout from the same value.
            yield return VersionConversion.ToWord(header.activeManager);

            if (ProtocolVersioning.VersionHasDeviceContractVersioning(header.activeManager))
            {
                yield return VersionConversion.ToWord(header.wrapperSet);
            }

            yield return header.outputDisposed;
            yield return header.optionsCollection;
            yield return header.windowHeader;
            yield return header.childContainer;
        }

        public static OptionsOptions Decode(MessagePayload payload,
            out ByteStream stream)
        {
            // An empty payload gives a null header and a null stream without reading anything.
            if (payload.Length < 1)
            {
                stream = null;
                return null;
            }

            stream = new ByteStream(payload.Data, (UInt32)payload.Length);

            Boolean decodeSucceeded;
            OptionsOptions header = Decode(stream, out decodeSucceeded);

            // When the version is not understood, the header built from the version alone is still
            // returned, but the caller gets no stream to continue from.
            if (!decodeSucceeded)
                stream = null;

            return header;
        }

        private static OptionsOptions Decode(IEnumerator<Byte> byteEnumerator, out Boolean decodeSucceeded)
        {
            try
            {
                Version version = VersionConversion.FromWord(byteEnumerator.ReadWord());

                // The rest of the layout depends on the version, so an incomprehensible version
                // stops after the first word.
                if (!ProtocolVersioning.VersionIsComprehensible(version))
                {
                    decodeSucceeded = false;
                    return new OptionsOptions(version);
                }

                Version implVersion =
                    ProtocolVersioning.VersionHasDeviceContractVersioning(version)
                        ? VersionConversion.FromWord(byteEnumerator.ReadWord())
                        : Version.None;

                // The first two words after the version words form the invocation id, in the order
                // they were read.
                MultiPartMessagingId invocationId = new MultiPartMessagingId(byteEnumerator.ReadWord(), byteEnumerator.ReadWord());

                UInt32 methodHash = byteEnumerator.ReadWord();

                var isOneWay = byteEnumerator.ReadWord();
                decodeSucceeded = true;

                return new OptionsOptions(version, implVersion, invocationId, methodHash, isOneWay);
            }
            catch (ArgumentException e)
            {
                // A shortfall inside ReadWord surfaces as an ArgumentException naming
                // byteEnumerator and wrapping the original exception.
                throw new ArgumentException("Enumerator yields insufficient amount of data", "byteEnumerator", e);
            }
        }
    }
}
