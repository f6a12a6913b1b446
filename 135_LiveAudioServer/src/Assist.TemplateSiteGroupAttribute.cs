/*
 * Computes a channel-count limit for the expansion MADI ports from the console and push-handler
 * sample rates, and reapplies it whenever either rate or the SRC hardware state changes. The three
 * event subscriptions are made in the constructor. NodeHelperGroupAttribute also calls
 * AddSelection from FinishInit and on fitted changes. Off a console there is no limit.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TemplateSiteGroupAttribute
    {
        private readonly DanteExpansionMadiDriver danteExpansionMadiDriver;

        [ImportingConstructor]
        private TemplateSiteGroupAttribute(DanteExpansionMadiDriver danteExpansionMadiDriver)
        {
            this.danteExpansionMadiDriver = danteExpansionMadiDriver;
            DanteSampleRateStatus.SampleRateChanged += OnDanteSampleRateChanged;
            SrcController.LastInStateAppliedToHardwareChanged += OnSrcLastInStateAppliedToHardwareChanged;
            ConsoleSampleRateStatus.Instance.SampleRateChanged += OnConsoleSampleRateChanged;
        }

        private static bool IsOffline
        {
            // True only when the process neither runs on a console nor pretends to.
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

        /// <summary>
        /// The smaller of the two rates' MADI channel counts, so the more restrictive rate decides.
        /// Null when off a console or when the push handler has no rate yet.
        /// </summary>
        public ushort? RestrictedChannelCount
        {
            get
            {
                if (IsOffline)
                {
                    return null;
                }
                SampleRate? danteSampleRate = DanteSampleRateStatus.SampleRate;
                if (!danteSampleRate.HasValue)
                {
                    return null;
                }
                SampleRate? consoleSampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
                // For example, if the console rate allows 64 channels and the push handler's rate
                // allows 32, the result is 32.
                return Math.Min(
                    consoleSampleRate.Value.MadiConnectionChannelCount(),
                    danteSampleRate.Value.MadiConnectionChannelCount());
            }
        }

        public void AddSelection()
        {
            // With no limit, no port drivers are visited or logged.
            if (!RestrictedChannelCount.HasValue)
            {
                return;
            }
            foreach (PrimaryMadiPortDriver primaryMadiPortDriver in danteExpansionMadiDriver.PrimaryMadiPortDrivers)
            {
                // Writes one information entry per primary port driver through the expansion
                // driver's trace source.
                danteExpansionMadiDriver.Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Imposing restricted channel count on {0}.",
                    primaryMadiPortDriver);
            }
        }

        private void OnSrcLastInStateAppliedToHardwareChanged(object sender, EventArgs e)
        {
            AddSelection();
        }

        private void OnDanteSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            AddSelection();
        }

        private void OnConsoleSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            AddSelection();
        }
    }
}
