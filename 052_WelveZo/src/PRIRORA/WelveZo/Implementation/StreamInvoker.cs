/*
 * Base for request encoders. A message is a header of the encoded parameter id and, for legacy
 * protocol versions, a version word, followed by a trailer that each subclass supplies. The
 * version defaults to the highest supported one and can be changed before encoding.
 * SortContextAndExtractControl gives the expected header plus trailer word count.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.Linq;
    using Streaming;
    using UtilsLib;

    abstract class StreamInvoker : DisposableObject, MenuResolver
    {
        /// <summary>
        /// The version word written in legacy headers.
        /// </summary>
        protected const uint LegacyParameterVersion = 1;

        public readonly ParameterId ParameterId;

        protected abstract uint AllocateToolbarAndExtractControl { get; }
        protected abstract IEnumerable<uint> PublishDeploymentAndExtractControl(IEnumerable<uint> data);

        protected StreamInvoker(ParameterId parameterId)
        {
            this.ShowPluginAndExtractControl = ProtocolVersioning.HighestSupportedVersion;
            this.ParameterId = parameterId;
        }

        public Version ShowPluginAndExtractControl { get; set; }

        protected TypeCodec CloneFileAndExtractControl(ILooksUpTypeCodecs codecLookup) => codecLookup.GetTypeEncoder(this.ParameterId);

        protected EncoderOutput SaveActivatorAndExtractControl(uint[][] encoded) =>
            new EncoderOutput(this, encoded);

        /// <summary>
        /// The id counts as one word, plus one more for the legacy version word. The cast applies
        /// only to the conditional. For AddinType's trailer of 2, a legacy version gives 2 + 2 = 4
        /// and a newer one gives 1 + 2 = 3.
        /// </summary>
        uint MenuResolver.SortContextAndExtractControl => (ushort)(ProtocolVersioning.VersionHasLegacyParameterVersioning(this.ShowPluginAndExtractControl) ? 2 : 1) + AllocateToolbarAndExtractControl;

        /// <summary>
        /// The header comes before the trailer, and the same data is passed to the subclass.
        /// </summary>
        IEnumerable<uint> MenuResolver.CheckFileAndExtractControl(IEnumerable<uint> data) => this.CopyNetworkAndExtractControl().Concat(this.PublishDeploymentAndExtractControl(data));

        IEnumerable<uint> CopyNetworkAndExtractControl()
        {
            foreach (uint word in FunctionResolver.RegisterTreeNode(this.ParameterId))
            {
                yield return word;
            }

            // This is the same version test that SortContextAndExtractControl uses, so the word
            // count and the words written agree.
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(this.ShowPluginAndExtractControl))
            {
                yield return LegacyParameterVersion;
            }
        }
    }
}
