/*
 * Base for encoding one parameter's output: a header of the encoded parameter id, plus a constant
 * 1 under legacy versioning, followed by a body the subclass supplies. The header has the shape
 * the AspectType constructor consumes. The version defaults to
 * ProtocolVersioning.HighestSupportedVersion and is read lazily, so setting
 * CloneServerAndJoinDirectory before enumerating the output changes it.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class PluginOptions: DisposableObject, ProcessSite
    {
        protected const uint reasonEnabledAndurlInstance = 1;
        protected PluginOptions(ParameterId parameter)
        {
            CloneServerAndJoinDirectory = ProtocolVersioning.HighestSupportedVersion;
            fontMapAndurlInstance = parameter;
        }

        public readonly ParameterId fontMapAndurlInstance;

        private Version version;
        public Version CloneServerAndJoinDirectory
        {
            get { return version; }
            set { version = value; }
        }

        protected TypeCodec FreeToolboxAndJoinDirectory(ILooksUpTypeCodecs codecLookup)
        {
            return codecLookup.GetTypeEncoder(fontMapAndurlInstance);
        }

        protected EncoderOutput EditResourceAndJoinDirectory(uint[][] children)
        {
            return new EncoderOutput(this, children);
        }

        uint ProcessSite.ViewOptionsAndJoinDirectory
        {
            get
            {
                // Yields 2 under legacy versioning and 1 otherwise, plus the subclass's count; the
                // legacy case counts one more because EncodeParameterHeader then emits one more
                // value.
                return (ushort)((ProtocolVersioning.VersionHasLegacyParameterVersioning(CloneServerAndJoinDirectory) ? 2 : 1))
                       + SearchGroupAndJoinDirectory;
            }
        }
        protected abstract uint SearchGroupAndJoinDirectory { get; }

        System.Collections.Generic.IEnumerable<uint> ProcessSite.LoadNetworkAndJoinDirectory(IEnumerable<uint> data)
        {
            // Concat keeps both parts lazy, so the header is built only as the result is
            // enumerated.
            return EncodeParameterHeader().Concat(SplitMenuItemAndJoinDirectory(data));
        }

        private IEnumerable<uint> EncodeParameterHeader()
        {
            // The using block disposes the id enumerator even if enumeration stops early.
            using (var parameterIdEncodingData = QueueScope.ProcessIcon(fontMapAndurlInstance).GetEnumerator())
                while (parameterIdEncodingData.MoveNext())
                    yield return parameterIdEncodingData.Current;

            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(this.CloneServerAndJoinDirectory))
                yield return reasonEnabledAndurlInstance;
        }

        protected abstract IEnumerable<uint> SplitMenuItemAndJoinDirectory(IEnumerable<uint> data);
    }
}
