/*
 * Decodes a message whose body holds dereferencers only. The constructor reads a size word, a
 * checksum word and that many data words. It stops when the size is too large, the checksum fails
 * or the id is undecodable, and then ParameterDatas stays null.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using Streaming;

    class ToolboxLoader : IconToken
    {
        public ToolboxLoader(Version protocolVersion, ByteStream stream)
            : base(protocolVersion, stream)
        {
            // When the size is rejected, neither the checksum nor the data is read from the
            // stream.
            if (!this.DisconnectFormAndExtractControl(ServerInfo.ExtractControl(stream)))
            {
                return;
            }

            uint checksum = ServerInfo.ExtractControl(stream);
            uint[] data = ServerInfo.EnableQueue(stream, this.ExtractedDataSize);

            if (!this.ExtractComponentAndExtractControl(checksum, data))
            {
                return;
            }
            if (!this.ParameterStatesAreDecodable)
            {
                return;
            }

            IEnumerator<uint> words = data.AsEnumerable().GetEnumerator();
            
            // ToArray runs the lazy iterator now, while the constructor still controls the
            // enumerator.
            this.ParameterDatas = ViewOutlineAndExtractControl(words).ToArray();
        }

        IEnumerable<ParameterData> ViewOutlineAndExtractControl(IEnumerator<uint> words)
        {
            uint offset = 0;
            // The offset advances by reference inside TryDecodeDereferencer, and each pass yields
            // one entry with a null state.
            while (offset < this.ExtractedDataSize)
            {
                var dereferencer = this.DereferencingScheme.TryDecodeDereferencer(words, ref offset);
                yield return InsertEditorAndExtractControl(dereferencer, null);
            }
        }
    }
}
