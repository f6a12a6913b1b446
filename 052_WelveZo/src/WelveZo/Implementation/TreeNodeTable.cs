/*
 * Follows NodeService's encoding path, but entries are encoded through
 * MenuItemTable.DisconnectNetwork. Its header carries no result code, only the data's word count
 * and a DomainStack.ProcessPlugin value over the data.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;


namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class TreeNodeTable
      : XmlFileType
    {
        public TreeNodeTable(ParameterId parameterId) : base(parameterId) { }


        /// <summary>
        /// Throws NotSupportedException when no codec is found for the type. Otherwise each entry
        /// is turned into its own word array before the base class combines them.
        /// </summary>
        public EncoderOutput NavigateReferenceAndDisconnectNetwork(ILooksUpTypeCodecs codecs, IEnumerable<ParameterData> parameterDatas)
        {
            CodecHolder det = new CodecHolder();
            det.codec = ClearDirectoryAndDisconnectNetwork(codecs);
            if (det.codec == null)
                throw new System.NotSupportedException();

            var concatArray = parameterDatas.Select(det.Encode).ToArray();
            return DeployActivatorAndDisconnectNetwork(concatArray);
        }


        sealed class CodecHolder
        {
            public TypeCodec codec;


            internal uint[] Encode(ParameterData parameterData)
            {
                return MenuItemTable.DisconnectNetwork(parameterData, this.codec).ToArray();
            }
        }


        protected override uint AttachDomainAndDisconnectNetwork => 2u;


        /// <summary>
        /// Yields two words, the same number AttachDomainAndDisconnectNetwork reports. data is
        /// enumerated by Count and again by DomainStack.ProcessPlugin.
        /// </summary>
        protected override IEnumerable<uint> SaveTreeNodeAndDisconnectNetwork(IEnumerable<uint> data)
        {
            yield return (uint)data.Count();

            yield return DomainStack.ProcessPlugin(data);
        }
    }
}
