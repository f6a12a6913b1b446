/*
 * Encodes a set of parameters with a codec chosen from a lookup and puts a two-word header, built
 * from the encoded words, in front of the result.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation.Streaming;

    #region Auto-generated code

    #pragma warning disable 0414 // unused field

    internal sealed
    class AssistantEventArgs : PluginOptions
    {
        public AssistantEventArgs(ParameterId parameterId)
            : base(parameterId)
        {
        }

        public PRIRORA.WelveZo.Implementation.Streaming.EncoderOutput ViewPathAndJoinDirectory(
            PRIRORA.WelveZo.Implementation.Streaming.ILooksUpTypeCodecs codecs,
            IEnumerable<PRIRORA.WelveZo.Implementation.ParameterData> parameters)
        {
            var codec = FreeToolboxAndJoinDirectory(codecs);
            // The codec is checked before the query runs, so a missing codec throws
            // NotSupportedException before any parameter is encoded.
            if (codec == null) throw new NotSupportedException();
            var query = from parameter in parameters
                select parameter.JoinDirectory(codec).ToArray();
            // ToArray runs each parameter's encoding here, giving one word array per parameter.
            var encoded = query.ToArray();
            return EditResourceAndJoinDirectory(encoded);
        }

        /// <summary>
        /// Matches the two words yielded below: the word count and the ProcessIcon value.
        /// </summary>
        protected override uint SearchGroupAndJoinDirectory => 2u;

        protected override IEnumerable<uint> SplitMenuItemAndJoinDirectory(IEnumerable<uint> words)
        {
            // Count walks words once and ProcessIcon walks them again, so the sequence is
            // enumerated twice.
            yield return (uint) words.Count();
            yield return words.ProcessIcon();
        }

    }

    #pragma warning restore 0414 // unused field

    #endregion
}
