namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;

    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.UtilsLib;
    /// <summary>
    /// Codec for the void type: it writes a single zero word and reads it back.
    /// </summary>
    [TypeAttribute(typeof(void))]
    internal sealed class ToolboxToken : TypeCodec
    {
        public ToolboxToken() {
        }

        public override IEnumerable<uint> Encode(object obj) {
            yield return 0;
        }

        /// <summary>
        /// Takes the one zero word that Encode writes and reports it consumed; output is always
        /// zero.
        /// </summary>
        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output) {
            words.MoveNext();
            output = 0;
            return 1;
        }      
    }
}
