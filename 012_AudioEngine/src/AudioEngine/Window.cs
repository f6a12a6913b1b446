/*
 * Pairs two DSP sound card functions built from the same prefix and display name and forwards each
 * call to both, the version list one first: ConnectToolbox passes the hardware variant to
 * ListRegistry on each, and SortStore calls SortStream on each.
 */
using PRIRORA.RalneRen.Platform;

// ReSharper disable CheckNamespace
#pragma warning disable 1591

namespace AudioEngine
{
    internal class Window
    {
        #region Fields

        private readonly ActivityHelper versionListFunction;
        private readonly SolutionOptions updateFunction;

        #endregion Fields

        #region Constructors

        public Window(string prefix, string dspDisplayName)
        {
            versionListFunction = new ActivityHelper(prefix, dspDisplayName);
            updateFunction = new SolutionOptions(prefix, dspDisplayName);
        }

        #endregion Constructors

        #region Properties

        private ActivityHelper VersionListFunc => versionListFunction;

        private SolutionOptions UpdateFunc => updateFunction;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Neither call is guarded, so both functions always receive the same variant.
        /// </summary>
        public void ConnectToolbox(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant hardwareVariant)
        {
            VersionListFunc.ListRegistry(hardwareVariant);
            UpdateFunc.ListRegistry(hardwareVariant);
        }

        public void SortStore()
        {
            VersionListFunc.SortStream();
            UpdateFunc.SortStream();
        }

        #endregion Methods
    }
}
