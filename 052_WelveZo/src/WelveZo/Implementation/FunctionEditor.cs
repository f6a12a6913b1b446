namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.WelveZo.Implementation.Streaming.ParameterDeferencing;

    /// <summary>
    /// Models an inbound reliable-unicast message encoding an untyped parameter state.
    /// </summary>
    class FunctionEditor : XmlFileType
    {
        /// <param name="reader">Reads the data stream encoding the message.</param>
        public FunctionEditor(Version version, ByteStream reader)
            : base(version, reader)
        {
            // the total length of the param state in bytes
            if (!this.GenerateFunctionAndClearServer(PluginFactory.ClearServer(reader)))
            {
                // A rejected size leaves the checksum and body unread, and ParameterDatas stays
                // null.
                return;
            }

            // checksum
            var messageChecksum = PluginFactory.ClearServer(reader);

            // attempt to interpret the body data
            uint[] body = PluginFactory.AttachConnection(reader, this.ExtractedDataSize);

            // check the body data checksum
            if (!this.FormatProjectAndClearServer(messageChecksum, body))
            {
                // On a checksum mismatch no values are decoded, even though the body has already
                // been read.
                return;
            }

            // Repeats the base check that Parameter is defined; for an unknown Id the scheme is
            // null and decoding must not run.
            if (this.Parameter.IsDefined())
            {
                var wordEnumerator = body.AsEnumerable().GetEnumerator();
                this.ParameterDatas = this.DecodeParameterDatas(wordEnumerator).ToArray();
            }
        }

        /// <summary>
        /// Only the dereferencers are decoded and no values are attached. The loop ends only when
        /// TryDecodeDereferencer advances position to ExtractedDataSize or beyond.
        /// </summary>
        IEnumerable<ParameterData> DecodeParameterDatas(IEnumerator<uint> words)
        {
            uint position = 0;
            while (position < this.ExtractedDataSize)
            {
                var dereferencer = this.DereferencingScheme.TryDecodeDereferencer(words, ref position);
                yield return ViewConnectionAndClearServer(dereferencer);
            }
        }
    }
}
