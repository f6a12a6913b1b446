/*
 * Base class for encoding a parameter message into words. The header is the parameter id, plus one
 * constant word when the current version uses legacy parameter versioning. After the header come
 * the field words, flattened in order and passed through the derived class's ToggleMenu. The
 * version defaults to the highest supported one and can be changed before encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class ServerTree : OutlineContextStubLoader
    {
        /// <summary>
        /// Constant word written as the legacy parameter version in the header.
        /// </summary>
        protected const uint firstSyncObject = 1;

        public readonly PRIRORA.WelveZo.ParameterId querySet;
        

        protected ServerTree(PRIRORA.WelveZo.ParameterId parameterId)
        {
            // Defaults to the highest supported version; callers who need the legacy header must
            // set an older version before encoding.
            ViewCommandAndTestStream = ProtocolVersioning.HighestSupportedVersion;

            querySet = parameterId;
        }

        public PRIRORA.WelveZo.Version ViewCommandAndTestStream { get; set; }

        protected TypeCodec PublishDialogAndTestStream(ILooksUpTypeCodecs codecs)
        {
            return codecs.GetTypeEncoder(querySet);
        }
        

        #region Encoding

        protected abstract IEnumerable<uint> ToggleMenu(IEnumerable<uint> words);

        /// <summary>
        /// Field words are concatenated in array order and then transformed by ToggleMenu; the
        /// unflattened fields are kept beside the wire words in the output.
        /// </summary>
        protected EncoderOutput AddServerAndTestStream(uint[][] fields)
        {
            var parameters = fields.SelectMany(field => field);

            var wire = NavigateDeploymentAndTestStream().Concat(ToggleMenu(parameters)).ToArray();
            return new EncoderOutput(wire, fields);
        }

        private IEnumerable<uint> NavigateDeploymentAndTestStream()
        {
            foreach (var word in ActivatorList.ConnectWindow(querySet))
            {
                yield return word;
            }

            // The extra word is written only for legacy-versioned protocols, which matches the
            // field that DeploymentSet's constructor skips when decoding.
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(ViewCommandAndTestStream))
            {
                yield return firstSyncObject;
            }
        }

        #endregion
    }
}
