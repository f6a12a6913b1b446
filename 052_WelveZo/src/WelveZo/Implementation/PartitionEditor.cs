/*
 * Base for encoders that write a header, made of the parameter id words plus the value 1 for
 * legacy protocol versions, followed by a body that a derived class produces from the given data.
 * The word count exposed through ActivityTree adds a header count to the derived class's count.
 * Both depend on ConnectAndClonePane, which starts at the highest supported version.
 */
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;
using System.Collections.Generic;
using System;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class PartitionEditor : PRIRORA.UtilsLib.DisposableObject, ActivityTree
    {
        protected const uint activeCaptionAndcontainerInstance = 1u;
        public readonly ParameterId optionsTokenAndcontainerInstance;

        private Version version;

        protected abstract uint SelectDirectoryAndClonePane { get; }

        protected abstract IEnumerable<uint> EditToolbarAndClonePane(IEnumerable<uint> data);

        protected PartitionEditor(ParameterId parameterId)
        {
            this.ConnectAndClonePane = ProtocolVersioning.HighestSupportedVersion;
            this.optionsTokenAndcontainerInstance = parameterId;
        }

        public Version ConnectAndClonePane { get { return this.version; } set { this.version = value; } }

        protected TypeCodec IncreasePathAndClonePane(ILooksUpTypeCodecs codecs)
        {
            return codecs.GetTypeEncoder(this.optionsTokenAndcontainerInstance);
        }

        protected EncoderOutput OpenMenuAndClonePane(uint[][] data)
        {
            return new EncoderOutput(this, data);
        }

        /// <summary>
        /// Adds 2 for legacy versions and 1 otherwise to the derived count; for example, a derived
        /// count of 3 gives 5 under a legacy version and 4 otherwise.
        /// </summary>
        uint ActivityTree.ExtractPartitionAndClonePane { get { return (ushort)(ProtocolVersioning.VersionHasLegacyParameterVersioning(this.ConnectAndClonePane) ? 2 : 1) + this.SelectDirectoryAndClonePane; } }

        IEnumerable<uint> ActivityTree.CheckPageAndClonePane(IEnumerable<uint> data)
        {
            // Concat and the EncodeHeader iterator are lazy, so the version is read when the
            // result is enumerated, not when this method is called.
            return this.EncodeHeader().Concat(this.EditToolbarAndClonePane(data));
        }

        private IEnumerable<uint> EncodeHeader()
        {
            foreach (uint uint32 in PaneSite.BuildMemory(this.optionsTokenAndcontainerInstance))
            {
                yield return uint32;
            }
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(this.ConnectAndClonePane))
            {
                yield return activeCaptionAndcontainerInstance;
            }
        }
    }
}
