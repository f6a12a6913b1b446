/*
 * Encodes outbound parameter states. Each ParameterData becomes a word array, and this object and
 * those arrays are wrapped together in an EncoderOutput. As a LineService it supplies the extra
 * header size and a body prefix, which the base class places after the parameter-id header.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;

    /// <summary>
    /// Provides some extra services that are common to all versions of the outbound reliable-unicast channel.
    /// </summary>
    sealed class AssemblyType : LineService
    {
        public AssemblyType(ParameterId parameter)
            : base(parameter)
        {
        }

        public EncoderOutput EditMenuAndClearServer(IEnumerable<ParameterData> parameterDatas)
        {
            var encodedData = parameterDatas.Select(pd => AddinList.AttachConnection(pd).ToArray()).ToArray();
            return this.DeleteIconAndClearServer(encodedData);
        }

        /// <summary>
        /// This value is two bytes.
        /// </summary>
        protected override uint AttachDockingPaneAndClearServer
        {
            get
            {
                // 1 plus ParameterIdSizeInBytes (1) gives 2, which the base adds after its own
                // parameter-id part.
                return 1 + LineService.ParameterIdSizeInBytes;
            }
        }

        protected override IEnumerable<uint> ViewToolboxAndClearServer(IEnumerable<uint> encodedValues)
        {
            // Count enumerates encodedValues here and the checksum enumerates them again, so the
            // sequence must be re-enumerable.
            yield return unchecked((uint)encodedValues.Count());
            yield return SolutionContext.CloseActivator(encodedValues);
        }
    }
}
