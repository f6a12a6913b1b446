/*
 * Reads a result code, a header word, a checksum and a word block from a stream, then decodes the
 * block into parameter data where each item carries its own result code. In compact form the
 * result code and checksum words are not read. When the parameter id is LP_REIMAGE_IF_BLANK, words
 * are read through a new ByteStream built from the stream, and the parameters become a fixed
 * one-element list.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;

    #region Auto-generated code

    #pragma warning disable 0414 // unused field

    internal sealed
    class DriveContext : AspectType
    {
        /// <summary>
        /// One shared array holding a single ParameterData built from null; every instance that
        /// takes this path gets this same array.
        /// </summary>
        private static readonly ParameterData[] EmptyParameterDatas = { new ParameterData(null) };

        public readonly ResultCode currentCaptionAndurlInstance;
        public DriveContext(PRIRORA.WelveZo.Version version, ByteStream stream, ILooksUpTypeCodecs codecs, bool compact)
            : base(version, stream)
        {
            // Compact skips header words only when the parameter id is not the special one;
            // otherwise the full header is read.
            bool skipHeader = !FormatDatabaseAndJoinDirectory & compact;
            currentCaptionAndurlInstance = (ResultCode) (skipHeader ? 0 : stream.JoinDirectory());

            // Unlike the checksum check, this check's result is ignored, so decoding goes on even
            // when it fails.
            ExitAddinAndJoinDirectory(stream.JoinDirectory());

            var checksum = skipHeader ? 0 : stream.JoinDirectory();
            var words = (FormatDatabaseAndJoinDirectory ? new ByteStream(stream) : stream).LoadEditor(ExtractedDataSize);

            // With skipHeader the checksum is 0 and is not verified.
            if (!skipHeader && !GenerateGroupAndJoinDirectory(checksum, words)) return;
            if (!ParameterStatesAreDecodable) return;

            ParameterDatas = FormatDatabaseAndJoinDirectory
                ? EmptyParameterDatas
                : BatchBuildDatabaseAndJoinDirectory(words.AsEnumerable().GetEnumerator(), codecs).ToArray();
        }

        public bool FormatDatabaseAndJoinDirectory => fontMapAndurlInstance == ParameterId.LP_REIMAGE_IF_BLANK;

        private IEnumerable<ParameterData> BatchBuildDatabaseAndJoinDirectory(IEnumerator<uint> words, ILooksUpTypeCodecs codecs)
        {
            var codec = this.BuildDomainAndJoinDirectory(codecs);
            if (codec == null) yield break;

            uint offset = 0;
            while (offset < ExtractedDataSize)
            {
                var dereferencer = DereferencingScheme.TryDecodeDereferencer(words, ref offset);

                object value;

                // One word is held back for the result code that follows each value; for example,
                // with a size of 6, the dereferencer takes 1 word and the codec 4, and the result
                // code word brings offset to 6, ending the loop.
                var remaining = ExtractedDataSize - offset - 1;
                offset += codec.Decode(words, remaining, out value);

                if (!words.MoveNext())
                    throw new InvalidOperationException();
                ResultCode resultCode;
                resultCode = (ResultCode) words.Current;
                offset++;

                yield return EnableViewAndJoinDirectory(dereferencer, value, resultCode);
            }
        }
    }

    #pragma warning restore 0414 // unused field

    #endregion
}
