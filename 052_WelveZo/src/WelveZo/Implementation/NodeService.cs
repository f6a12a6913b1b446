/*
 * Encodes parameter data for a ParameterId into an EncoderOutput. A codec is looked up, each
 * ParameterData becomes a word array through MenuItemTable.ProcessPlugin, and the arrays go to the
 * base class. Its own header words are the result code, the data's word count and a
 * DomainStack.ProcessPlugin value over the data.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;


namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class NodeService
      : XmlFileType
    {
        public const ResultCode currentFilter = (ResultCode)0;


        public NodeService(ParameterId parameterId) : base(parameterId)
        {
            ParameterResultCode = (ResultCode)0;
        }


        ResultCode resultCode;

        public ResultCode ParameterResultCode
        {
            get  {  return resultCode;  }
            set  {  resultCode = value;  }
        }


        /// <summary>
        /// Throws NotSupportedException when no codec is found. ToArray encodes every entry before
        /// the base class receives the arrays.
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


        /// <summary>
        /// Holding the codec in an object lets Encode be passed to Select as a method group.
        /// </summary>
        sealed class CodecHolder
        {
            public TypeCodec codec;


            internal uint[] Encode(ParameterData parameterData)
            {
                return MenuItemTable.ProcessPlugin(parameterData, this.codec).ToArray();
            }
        }


        protected override uint AttachDomainAndDisconnectNetwork => 3u;


        /// <summary>
        /// Yields three words, the number AttachDomainAndDisconnectNetwork reports. data is
        /// enumerated twice, once by Count and once by DomainStack.ProcessPlugin.
        /// </summary>
        protected override IEnumerable<uint> SaveTreeNodeAndDisconnectNetwork(IEnumerable<uint> data)
        {
            yield return (uint)ParameterResultCode;

            yield return (uint)data.Count();

            yield return DomainStack.ProcessPlugin(data);
        }
    }
}
