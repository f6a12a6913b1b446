using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Works out a restricted MADI channel count for the Dante expansion primary ports from the console and Dante sample rates.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class PathAttributeConditionSet
    {
        [ImportingConstructor]
        private PathAttributeConditionSet(DanteExpansionMadiDriver driver)
        {
            _console = driver;
            DanteSampleRateStatus.SampleRateChanged += OnDanteSampleRateChanged;
            DanteSrcController.LastInStateAppliedToHardwareChanged += OnSrcStateApplied;
            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnConsoleSampleRateChanged;
        }

        #region Private Free/Static Functions

        /// <summary>
        /// Counts as on a console when running on one or pretending to be.
        /// </summary>
        private static bool IsOffConsole { get { return (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole); } }

        private static SampleRateStatus DanteSampleRateStatus { get { return AudioEngine.Instance.DanteSampleRatePushHandler; } }

        private static IControlsSrc DanteSrcController { get { return AudioEngine.Instance.DanteBrooklynSrcController; } }

        private readonly DanteExpansionMadiDriver _console;

        #endregion

        // Returns null if we do nothing.
        public ushort? RestrictedChannelCount
        {
            get
            {
                // If not running on a console, do nothing.
                if(IsOffConsole)
                    return null;

                var danteSrate = DanteSampleRateStatus.SampleRate;
                if(!danteSrate.HasValue)
                    return null;

                // Value below throws if the console rate is unknown; only the Dante rate is
                // checked.
                var consoleSrate = ConsoleSampleRateStatus.Instance.SampleRate;

                var mcc1 = consoleSrate.Value.MadiConnectionChannelCount();
                var mcc2 = danteSrate.Value.MadiConnectionChannelCount();
                var newChannelCount = Math.Min(mcc1, mcc2);
                return newChannelCount;
            }
        }

        /// <summary>
        /// Determines whether, based on the current configuration, a restricted channel count applies to the PRIs.
        /// If so, the restriction is traced for each PRI.
        /// </summary>
        public void ImposeChannelCount()
        {
            var newChannelCount = RestrictedChannelCount;
            if(!newChannelCount.HasValue)
                return;

            foreach(var pri in _console.PrimaryMadiPortDrivers)
            {
                _console.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Imposing restricted channel count on {0}.", pri);
            }
        }

        #region Event Handlers

        private void OnSrcStateApplied(object sender, EventArgs e) { ImposeChannelCount(); }
        private void OnDanteSampleRateChanged(object sender, SampleRateEventArgs e) { ImposeChannelCount(); }
        private void OnConsoleSampleRateChanged(object sender, SampleRateEventArgs e) { ImposeChannelCount(); }
        #endregion
    }
}
