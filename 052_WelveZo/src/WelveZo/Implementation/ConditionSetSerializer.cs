/*
 * Converts an ActivatorSettingsConditionSet to and from words, where the leading version decides
 * whether a contract version word follows, making the count five or six. Parsing reads that
 * version first; if it is not comprehensible, a set holding only the version is returned and the
 * parse counts as incomplete, otherwise the remaining words are read. The public Parse wraps the
 * payload in a ByteStream and hands that stream back, advanced past the parsed words, only when
 * parsing completed.
 */
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Streaming;
using System;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ConditionSetSerializer
    {
        public static ushort GetWordCount(Version version)
        {
            return !ProtocolVersioning.VersionHasDeviceContractVersioning(version) ? (ushort)5 : (ushort)6;
        }

        /// <summary>
        /// The order mirrors Parse: wrapperLength is tested for contract versioning to decide
        /// whether wrapperAvailable is written, and four fixed words follow.
        /// </summary>
        public static IEnumerable<uint> ToWords(this ActivatorSettingsConditionSet conditionSet)
        {
            yield return conditionSet.wrapperLength.ToWord();
            if (ProtocolVersioning.VersionHasDeviceContractVersioning(conditionSet.wrapperLength))
            {
                yield return conditionSet.wrapperAvailable.ToWord();
            }
            yield return conditionSet.nextHandler;
            yield return conditionSet.nextMessage;
            yield return conditionSet.activeOutput;
            yield return conditionSet.childContainer;
        }

        public static ActivatorSettingsConditionSet Parse(MessagePayload payload, out ByteStream stream)
        {
            // An empty payload yields no set and no stream instead of an exception.
            if (payload.Length < 1)
            {
                stream = null;
                return null;
            }
            stream = new ByteStream(payload.Data, (uint)payload.Length);
            bool isComplete;
            ActivatorSettingsConditionSet conditionSet = Parse((IEnumerator<byte>)stream, out isComplete);
            // An incomplete parse disposes the stream here, so ownership passes to the caller only
            // when a stream is returned.
            if (!isComplete)
            {
                stream.Dispose();
                stream = null;
            }
            return conditionSet;
        }

        private static ActivatorSettingsConditionSet Parse(IEnumerator<byte> byteEnumerator, out bool isComplete)
        {
            try
            {
                Version version = VersionSerializer.FromWord(byteEnumerator.ReadWord());
                if (!ProtocolVersioning.VersionIsComprehensible(version))
                {
                    isComplete = false;
                    return new ActivatorSettingsConditionSet(version);
                }
                Version contractVersion = ProtocolVersioning.VersionHasDeviceContractVersioning(version) ? VersionSerializer.FromWord(byteEnumerator.ReadWord()) : Version.None;
                uint firstIdPart = byteEnumerator.ReadWord();
                uint secondIdPart = byteEnumerator.ReadWord();
                uint firstValue = byteEnumerator.ReadWord();
                uint secondValue = byteEnumerator.ReadWord();
                isComplete = true;
                return new ActivatorSettingsConditionSet(version, contractVersion, new MultiPartMessagingId(firstIdPart, secondIdPart), firstValue, secondValue);
            }
            catch (ArgumentException innerException)
            {
                // ReadWord signals a short stream with ArgumentException; it is rewrapped with
                // this parameter name and kept as the inner exception, while other exception types
                // pass through unchanged.
                throw new ArgumentException("Enumerator yields insufficient amount of data", "byteEnumerator", innerException);
            }
        }
    }
}
