/*
 * Decodes an inbound message carrying typed parameter values. The base constructor reads the
 * parameter id, then this constructor reads a size word, a checksum word and the body words. It
 * stops early if the size is implausible or the checksum does not match. Only a defined parameter
 * id leads to codec lookup and decoding into ParameterDatas.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.WelveZo.Implementation.Streaming.ParameterDeferencing;

    /// <summary>
    /// Models an inbound reliable-unicast message encoding a typed parameter state.
    /// </summary>
    class ActivitySite : XmlFileType
    {
        public ActivitySite(Version version, ByteStream reader, ILooksUpTypeCodecs encoders)
            : base(version, reader)
        {
            // the total length of the param state in bytes
            if (!this.GenerateFunctionAndClearServer(PluginFactory.ClearServer(reader)))
            {
                // Returning here leaves ParameterDatas null, which BuildProjectAndClearServer
                // replaces with an empty sequence.
                return;
            }

            // checksum
            var messageChecksum = PluginFactory.ClearServer(reader);

            // attempt to interpret the body data
            uint[] body = PluginFactory.AttachConnection(reader, this.ExtractedDataSize);

            // check the body data checksum
            if (!this.FormatProjectAndClearServer(messageChecksum, body))
            {
                return;
            }

            if (this.Parameter.IsDefined())
            {
                var wordEnumerator = body.AsEnumerable().GetEnumerator();
                // ToArray runs the lazy iterator at once, so decoding finishes inside the
                // constructor.
                this.ParameterDatas = this.DecodeParameterDatas(wordEnumerator, encoders).ToArray();
            }
        }

        IEnumerable<ParameterData> DecodeParameterDatas(IEnumerator<uint> words, ILooksUpTypeCodecs encoders)
        {
            var encoder = this.DeleteOptionsAndClearServer(encoders);
            // With no codec for this parameter id, no entries are produced and ParameterDatas
            // becomes an empty array.
            if (encoder == null)
            {
                yield break;
            }

            uint position = 0;
            while (position < this.ExtractedDataSize)
            {
                var dereferencer = this.DereferencingScheme.TryDecodeDereferencer(words, ref position);

                object data;
                // The remaining budget is passed to the codec as its word limit.
                var bytesToDecode = this.ExtractedDataSize - position;
                // The position advances by the count that the dereferencer decode and the codec
                // return, and the loop ends once it reaches ExtractedDataSize.
                position += encoder.Decode(words, bytesToDecode, out data);
                // A dereferencer with a channel number gives ParameterChannelData, one with an
                // ownership domain gives OwnershipDomainData, and anything else gives plain
                // ParameterData.
                yield return ViewConnectionAndClearServer(dereferencer, data);
            }
        }
    }
}
