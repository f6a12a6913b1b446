/*
 * Base class that builds the outgoing word stream for a parameter. It first writes a header, which
 * is the parameter id and, for versions with legacy parameter versioning, one extra word. After
 * the header come the payload words of the subclass. The word count and the emitted header test
 * the same version condition, so they agree for any BackendVersion.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class PackageToken : EphemeralObject, DiskInvoker
    {
        protected const uint LegacyTranslationWord = 1;

        public readonly ParameterId ParameterId;

        protected PackageToken(ParameterId parameterId)
        {
            // New instances start at the highest supported version; callers can lower it
            // afterwards through the setter.
            BackendVersion = ProtocolVersioning.HighestSupportedVersion;
            ParameterId = parameterId;
        }

        public Version BackendVersion { get; set; }

        protected TypeCodec SaveActionAndClearCommand(ILooksUpTypeCodecs lookup)
        {
            return lookup.GetTypeEncoder(ParameterId);
        }

        protected abstract uint SelectStoreAndClearCommand { get; }

        protected EncoderOutput SortDirectoryAndClearCommand(uint[][] payloadWords)
        {
            return new EncoderOutput(this, payloadWords);
        }

        uint DiskInvoker.PrintContextAndClearCommand
        {
            get
            {
                // The count is 2 with the legacy word and 1 without it, plus the subclass's own
                // count. For example, ReferenceSet on a legacy version gives 2 + 2 = 4.
                var legacyWordsCount = (ushort)(ProtocolVersioning.VersionHasLegacyParameterVersioning(BackendVersion) ? 2 : 1);
                return legacyWordsCount + SelectStoreAndClearCommand;
            }
        }

        IEnumerable<uint> DiskInvoker.SplitContextAndClearCommand(IEnumerable<uint> payload)
        {
            // The header comes first, so a subclass's payload words always follow the parameter
            // id.
            return UpdateDeviceAndClearCommand().Concat(BatchBuildTemplateAndClearCommand(payload));
        }

        protected abstract IEnumerable<uint> BatchBuildTemplateAndClearCommand(IEnumerable<uint> payload);

        private IEnumerable<uint> UpdateDeviceAndClearCommand()
        {
            foreach (var berWord in ActionQueue.SplitReference(ParameterId))
            {
                yield return berWord;
            }

            // The subscribe message payload has a legacy word payload that was never elided from the format
            if (ProtocolVersioning.VersionHasLegacyParameterVersioning(BackendVersion))
                yield return LegacyTranslationWord;
        }
    }
}
