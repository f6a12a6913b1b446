/*
 * Reads a header and a block of words from a byte stream and turns the words into parameter data,
 * each marked as successful. The constructor reads the stream strictly in order: one header word,
 * then a checksum word, then ExtractedDataSize words. It stops early, leaving ParameterDatas
 * unset, when any check fails. Decoding walks one shared enumerator, so each dereferencer's words
 * and its value's words are taken back to back.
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

    internal
    class AspectInfo : AspectType
    {
        public AspectInfo(PRIRORA.WelveZo.Version version, ByteStream stream, ILooksUpTypeCodecs codecs)
            : base(version, stream)
        {
            // The first word is read and checked before anything else; returning here leaves the
            // checksum and data words unread in the stream.
            if (!ExitAddinAndJoinDirectory(stream.JoinDirectory())) return;

            var checksum = stream.JoinDirectory();
            var words = stream.LoadEditor(ExtractedDataSize);
            if (!GenerateGroupAndJoinDirectory(checksum, words)) return;
            if (!ParameterStatesAreDecodable) return;
            var enumerator = words.AsEnumerable().GetEnumerator();
            ParameterDatas = BatchBuildDatabaseAndJoinDirectory(enumerator, codecs).ToArray();
        }

        private IEnumerable<ParameterData> BatchBuildDatabaseAndJoinDirectory(IEnumerator<uint> words,
            ILooksUpTypeCodecs codecs)
        {
            var codec = BuildDomainAndJoinDirectory(codecs);
            // With no codec the sequence is empty, so ParameterDatas becomes an empty array.
            if (codec == null) yield break;

            var offset = 0u;
            while (offset < ExtractedDataSize)
            {
                var dereferencer = DereferencingScheme.TryDecodeDereferencer(words, ref offset);

                object value;
                var remaining = this.ExtractedDataSize - offset;
                // Decode returns how many words it used; for example, with a size of 5, the
                // dereferencer takes 1 word and the codec takes 4, so offset reaches 5 and the
                // loop yields one item.
                offset += codec.Decode(words, remaining, out value);

                yield return EnableViewAndJoinDirectory(dereferencer, value, ResultCode.Success);
            }
        }
    }

    #pragma warning restore 0414 // unused field

    #endregion
}
