/*
 * Works out a MADI connection channel count limit from the console and audio engine Dante sample
 * rates. It re-runs ResetChannelCounts whenever either rate, or the engine's sample rate converter
 * state, changes. The limit is the smaller of the two rates' channel counts, or null when running
 * outside a console or when the engine rate is unknown. ResetChannelCounts does nothing without a
 * limit and otherwise writes one trace line per primary MADI port of the injected driver.
 */
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace LiveAudioServer
    {
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export]
    sealed class PathHelperDirectoryManager
        {
        private readonly DanteExpansionMadiDriver MadiDriver;

        [ImportingConstructor]
        private PathHelperDirectoryManager (DanteExpansionMadiDriver madiDriver)
            {
            this.MadiDriver = madiDriver;
            AudioEngineSampleRateStatus.SampleRateChanged += this.HandleSampleRateSampleRateChanged;
            AudioEngineSrcManager.LastInStateAppliedToHardwareChanged += this.HandleSrcManagerLastInStateAppliedToHardwareChanged;
            ConsoleSampleRateStatus.Instance.SampleRateChanged += this.HandleConsoleSampleRateStatusSampleRateChanged;
            }

        /// <summary>
        /// True when the process is neither on a real console nor pretending to be one; in that
        /// case no limit is reported.
        /// </summary>
        private static bool IsUnitTest => !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;
        private static SampleRateStatus AudioEngineSampleRateStatus => AudioEngine.Instance.DanteSampleRatePushHandler;
        private static IControlsSrc AudioEngineSrcManager => AudioEngine.Instance.DanteBrooklynSrcController;

        public ushort? RestrictedMaximumConnectionChannelCount
            {
            get
                {
                if (IsUnitTest)
                    {
                    return null;
                    }

                var audioEngineDanteSampleRate = AudioEngineSampleRateStatus.SampleRate;
                if (!audioEngineDanteSampleRate.HasValue)
                    {
                    return null;
                    }

                var consoleSampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
                // Taking the minimum lets the more restrictive side bound the count: if the
                // console rate allows 64 channels and the engine rate 32, the result is 32. The
                // console rate is read without a HasValue check, so it must be known whenever the
                // engine rate is.
                return (ushort)System.Math.Min (consoleSampleRate.Value.MadiConnectionChannelCount(), audioEngineDanteSampleRate.Value.MadiConnectionChannelCount());
                }
            }

        public void ResetChannelCounts()
            {
            if (!this.RestrictedMaximumConnectionChannelCount.HasValue)
                {
                return;
                }

            foreach (var port in this.MadiDriver.PrimaryMadiPortDrivers)
                {
                this.MadiDriver.Trace.TraceEvent (System.Diagnostics.TraceEventType.Information, 0, "Imposing restricted channel count on {0}.", port);
                }
            }

        private void HandleSrcManagerLastInStateAppliedToHardwareChanged (object sender, System.EventArgs e)
            {
            this.ResetChannelCounts();
            }

        private void HandleConsoleSampleRateStatusSampleRateChanged (object sender, SampleRateEventArgs e)
            {
            this.ResetChannelCounts();
            }

        private void HandleSampleRateSampleRateChanged (object sender, SampleRateEventArgs e)
            {
            this.ResetChannelCounts();
            }
        }
    }
