/*
 * Pairs a FormInfo and a TemplateSerializer built from the same prefix and display name and
 * forwards each call to both, FormInfo first. RebuildServer passes the variant to QuoteDomain, and
 * CheckDatabase calls RegisterToolbox.
 */
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

namespace AudioEngine
{
    internal class ResourceFactory
    {
        private FormInfo VersionListFunc
        {
            get { return versionListFunc; }
        }

        private TemplateSerializer UpdateFunc
        {
            get { return updateFunc; }
        }

        public void RebuildServer(DspSoundCardHardwareVariant variant)
        {
            VersionListFunc.QuoteDomain(variant);
            UpdateFunc.QuoteDomain(variant);
        }

        public void CheckDatabase()
        {
            VersionListFunc.RegisterToolbox();
            UpdateFunc.RegisterToolbox();
        }

        private readonly FormInfo versionListFunc;
        private readonly TemplateSerializer updateFunc;

        /// <summary>
        /// Both fields are readonly and set only here, so the forwarding properties return these
        /// same objects for the instance's lifetime.
        /// </summary>
        public ResourceFactory(string prefix, string displayName)
        {
            this.versionListFunc = new FormInfo(prefix, displayName);
            this.updateFunc = new TemplateSerializer(prefix, displayName);
        }
    }
}
