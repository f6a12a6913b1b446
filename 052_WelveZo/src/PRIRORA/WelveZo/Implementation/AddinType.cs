/*
 * Encodes a group of parameter entries as dereferencing words only, one array per entry, and wraps
 * them in an EncoderOutput through the base class.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using Streaming;

    sealed class AddinType : StreamInvoker
    {
        public AddinType(ParameterId parameterId)
            : base(parameterId)
        {
        }

        public EncoderOutput DisconnectGroupAndExtractControl(IEnumerable<ParameterData> parameterDatas)
        {
            uint[][] encoded = parameterDatas.Select(d => d.EnableQueue().ToArray()).ToArray();

            return this.SaveActivatorAndExtractControl(encoded);
        }

        /// <summary>
        /// Two trailer words, matching the count and checksum yielded by
        /// PublishDeploymentAndExtractControl.
        /// </summary>
        protected override uint AllocateToolbarAndExtractControl => 2;

        protected override IEnumerable<uint> PublishDeploymentAndExtractControl(IEnumerable<uint> data)
        {
            // The trailer is the number of data words followed by their checksum.
            yield return (uint)data.Count();
            yield return BitmapToken.RegisterTreeNode(data);
        }
    }
}
