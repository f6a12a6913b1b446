/*
 * Works out a restricted MADI channel count as the smaller of the channel counts that the console
 * and Dante sample rates allow. It reruns AllocateBookmark whenever the Dante sample rate, the
 * console sample rate or the SRC state last applied to hardware changes. When a restriction
 * exists, AllocateBookmark writes an information trace for each primary MADI port driver of the
 * injected driver.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.TempestUtils;
using PRIRORA.DanteBulkIO;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class BuilderInvokerMethodTree
    {
        private readonly DanteExpansionMadiDriver _madiDriver;

        [ImportingConstructor]
        private BuilderInvokerMethodTree(DanteExpansionMadiDriver madiDriver)
        {
            _madiDriver = madiDriver;

            // Each of these three sources triggers the same recomputation.
            DanteSampleRateStatus.SampleRateChanged += OnDanteSampleRateChanged;
            SrcController.LastInStateAppliedToHardwareChanged += OnLastInStateAppliedToHardwareChanged;
            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnConsoleSampleRateChanged;
        }

        private static bool IsOffConsole
        {
            // Counts as on a console when the process really is on one or is pretending to be.
            get { return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole; }
        }

        private static SampleRateStatus DanteSampleRateStatus
        {
            get { return AudioEngine.Instance.DanteSampleRatePushHandler; }
        }

        private static IControlsSrc SrcController
        {
            get { return AudioEngine.Instance.DanteBrooklynSrcController; }
        }

        public ushort? SelectDockingPane
        {
            get
            {
                // Off a console no restriction applies.
                if (IsOffConsole) return null;

                var rate = DanteSampleRateStatus.SampleRate;
                // No restriction while the Dante sample rate is unknown.
                if (!rate.HasValue) return null;

                var sampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
                // The smaller of the two channel counts wins, so 64 channels at the console rate
                // and 32 at the Dante rate give 32.
                return (ushort)
                       Math.Min(sampleRate.Value.MadiConnectionChannelCount(),
                                rate.Value.MadiConnectionChannelCount());
            }
        }

        public void AllocateBookmark()
        {
            // Without a restricted count nothing is traced.
            if (!SelectDockingPane.HasValue) return;

            foreach (var portDriver in _madiDriver.PrimaryMadiPortDrivers)
            {
                _madiDriver.Trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Information, 0,
                    "Imposing restricted channel count on {0}.", portDriver);
            }
        }

        private void OnLastInStateAppliedToHardwareChanged(object sender, EventArgs e)
        {
            AllocateBookmark();
        }

        private void OnDanteSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            AllocateBookmark();
        }

        private void OnConsoleSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            AllocateBookmark();
        }
    }
}
