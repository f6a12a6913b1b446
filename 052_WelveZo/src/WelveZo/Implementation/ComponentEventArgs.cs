/*
 * Decodes a component event payload after the base header: a size, a checksum and that many data
 * words. The data becomes parameter datas only if the size is within the limit, the checksum
 * matches and the parameter id is defined. Any failed check leaves ParameterDatas null, with the
 * matching flag set by the base class.
 */
using System.Linq;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Streaming;
using System;
using PRIRORA.WelveZo.Implementation;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    internal class ComponentEventArgs : FunctionEventArgs
    {
        public ComponentEventArgs(Version version, ByteStream stream) : base(version, stream)
        {
            if (!this.FindToolbarAndClonePane(DirectoryProvider.ClonePane(stream)))
            {
                return;
            }
            uint checksum = DirectoryProvider.ClonePane(stream);
            uint[] data = DirectoryProvider.LoadActivity(stream, this.ExtractedDataSize);
            if (!this.DeleteDriveAndClonePane(checksum, data))
            {
                return;
            }
            // The size, checksum and data are read before this check, so the payload is consumed
            // even when states cannot be decoded.
            if (!this.ParameterStatesAreDecodable)
            {
                return;
            }
            IEnumerator<uint> enumerator = data.AsEnumerable<uint>().GetEnumerator();
            this.ParameterDatas = this.DecodeParameterDatas(enumerator).ToArray<ParameterData>();
        }

        private IEnumerable<ParameterData> DecodeParameterDatas(IEnumerator<uint> enumerator)
        {
            // TryDecodeDereferencer advances position through ref, and the loop ends once position
            // reaches ExtractedDataSize; with a size of zero it yields nothing.
            for (uint position = 0u; position < this.ExtractedDataSize;)
            {
                ParameterDereferencer dereferencer = this.DereferencingScheme.TryDecodeDereferencer(enumerator, ref position);
                yield return FunctionEventArgs.UnregisterXmlFileAndClonePane(dereferencer);
            }
        }
    }
}
