/*
 * Pairs a SelectionAttribute and a FileList built from the same prefix and name, and drives them
 * together. PublishSelection hands the hardware variant to both through AllocateTextFile, and
 * UncheckStream calls OrderSymbol on both, each time with the version list first.
 */
using PRIRORA.RalneRen.Platform;

namespace AudioEngine
{
    class DockingPaneProvider
    {
        private readonly SelectionAttribute versionListFunc;
        private readonly FileList updateFunc;

        public DockingPaneProvider(string prefix, string name)
        {
            this.versionListFunc = new SelectionAttribute(prefix, name);
            this.updateFunc = new FileList(prefix, name);
        }

        private SelectionAttribute VersionListFunc
        {
            get { return versionListFunc; }
        }

        private FileList UpdateFunc
        {
            get { return updateFunc; }
        }

        public void PublishSelection(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant)
        {
            VersionListFunc.AllocateTextFile(hardwareVariant);
            UpdateFunc.AllocateTextFile(hardwareVariant);
        }

        public void UncheckStream()
        {
            VersionListFunc.OrderSymbol();
            UpdateFunc.OrderSymbol();
        }
    }
}
