using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    /// <summary>
    ///     Class to set default behaviours in TempestDante for the console.
    ///     Metering is disabled for the console.
    /// </summary>
    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class LiveEnvironmentConfiguration : ISpecifiesEnvironmentConfiguration
    {
        public bool MeteringIsEnabled => false;
        /// <summary>
        /// Runs TempestDante as the heavyweight controller with no metering and no SDP browsing.
        /// </summary>
        public bool HeavyweightController => true;
        public bool BrowseForSdps => false;
    }
}
