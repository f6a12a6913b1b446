/*
 * Exports fixed environment settings through ISpecifiesEnvironmentConfiguration: metering off,
 * heavyweight controller on and SDP browsing off, each returned as a constant, so none changes at
 * run time.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class AddinStackEditorSerializer : ISpecifiesEnvironmentConfiguration
    {
        public AddinStackEditorSerializer()
        {
        }

        public bool MeteringIsEnabled
        {
            get { return false; }
        }

        public bool HeavyweightController
        {
            get { return true; }
        }

        public bool BrowseForSdps
        {
            get { return false; }
        }
    }
}
