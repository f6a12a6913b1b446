/*
 * Decodes one block of parameter data: after the base header it checks the size and checksum of
 * the encoded values, then turns them into ParameterData entries through the dereferencing scheme.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    internal class FormContext: AspectType
    {
        public FormContext(Version version, ByteStream stream)
            : base(version, stream)
        {
            var dataSize = IconDictionary.JoinDirectory(stream);

            if (!ExitAddinAndJoinDirectory(dataSize))
                return;

            uint checksum = IconDictionary.JoinDirectory(stream);

            var encoded = IconDictionary.LoadEditor(stream, ExtractedDataSize);

            // The checksum is verified even when states are not decodable, so DataFailedChecksum
            // can be set for an undefined id.
            if (!GenerateGroupAndJoinDirectory(checksum, encoded))
                return;

            if (!ParameterStatesAreDecodable)
                return;

            var encodedEnum = ((IEnumerable<uint>)encoded).GetEnumerator();
            // ToArray runs the lazy decoder here, inside the constructor, so decoding happens
            // once.
            ParameterDatas = DecodeParameterDatas(encodedEnum).ToArray();
        }

        private IEnumerable<ParameterData> DecodeParameterDatas(IEnumerator<uint> encodedEnum)
        {
            uint encodedSelector = 0;
            while (encodedSelector < ExtractedDataSize)
            {
                // The call advances encodedSelector by the values it consumed; the loop ends once
                // it reaches ExtractedDataSize.
                ParameterDereferencer dereferencer
                    = DereferencingScheme.TryDecodeDereferencer(encodedEnum, ref encodedSelector);
                yield return EnableViewAndJoinDirectory(dereferencer);
            }
        }
    }
}
