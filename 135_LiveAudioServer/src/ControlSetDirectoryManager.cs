/*
 * Supplies a fixed environment configuration with metering disabled, heavyweight controller
 * enabled and SDP browsing disabled.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
    {
    [Export (typeof (ISpecifiesEnvironmentConfiguration))]
    internal sealed class ControlSetDirectoryManager : ISpecifiesEnvironmentConfiguration
        {
        public bool MeteringIsEnabled => false;

        public bool HeavyweightController => true;

        public bool BrowseForSdps => false;
        }
    }
