/*
 * Computes a restricted MADI channel count for the imported MADI driver and reacts whenever it may
 * have changed. The constructor subscribes to the Dante sample-rate status, the Dante SRC
 * controller's applied-state event and the console sample-rate status. Each of those handlers
 * calls GenerateAssembly, which reads LoadMenu and, when that yields a value, writes a trace event
 * for each primary MADI port driver. LoadMenu derives its value fresh on each read, so no count is
 * cached between events.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestUtils;

namespace LiveAudioServer
{
    /// <summary>
    /// Works out the number of channels a DanteExpansionMadiDriver's primary ports can carry: the lower of the
    /// MADI channel counts at the console's sample rate and at the sample rate of the application's Dante engine.
    /// It is re-evaluated whenever either sample rate or the Dante engine's SRC state changes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AddinSetEditorSerializer
    {
        private readonly DanteExpansionMadiDriver mMadiDriver;

        [ImportingConstructor]
        private AddinSetEditorSerializer(DanteExpansionMadiDriver madiDriver)
        {
            mMadiDriver = madiDriver;

            // The status objects are fetched once here, so these handlers stay attached to
            // whatever instances AudioEngine returned at construction time.
            DanteSampleRateStatus.SampleRateChanged += OnDanteSampleRateChanged;
            DanteSrcController.LastInStateAppliedToHardwareChanged += OnSrcStateAppliedToHardwareChanged;
            ((SampleRateStatus) ConsoleSampleRateStatus.Instance).SampleRateChanged += OnConsoleSampleRateChanged;
        }

        private static bool IsNotOnConsole
        {
            // Either a real console or the pretend flag counts as being on a console.
            get { return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole; }
        }

        private static SampleRateStatus DanteSampleRateStatus
        {
            get { return AudioEngine.Instance.DanteSampleRatePushHandler; }
        }

        private static IControlsSrc DanteSrcController
        {
            get { return AudioEngine.Instance.DanteBrooklynSrcController; }
        }

        public Nullable<ushort> LoadMenu
        {
            get
            {
                // Null is returned off console and while the Dante rate is unknown, and
                // GenerateAssembly then does nothing.
                if (IsNotOnConsole)
                    return null;
                var danteSampleRate = DanteSampleRateStatus.SampleRate;
                if (!danteSampleRate.HasValue)
                    return null;
                var consoleSampleRate = ((SampleRateStatus) ConsoleSampleRateStatus.Instance).SampleRate;

                // Each rate is mapped to its MADI channel count and the smaller is kept, so the
                // value fits both sides; if the counts were 64 and 32, the result would be 32.
                return (ushort) Math.Min((ushort) SampleRateExtensions.MadiConnectionChannelCount(consoleSampleRate.Value),
                                         (ushort) SampleRateExtensions.MadiConnectionChannelCount(danteSampleRate.Value));
            }
        }

        public void GenerateAssembly()
        {
            if (!LoadMenu.HasValue)
                return;

            // This writes one Information event per primary port driver; the driver is cast to
            // Card only to reach its trace source.
            foreach (var madiPortDriver in mMadiDriver.PrimaryMadiPortDrivers)
            {
                ((Card) mMadiDriver).Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                                    "Imposing restricted channel count on {0}.", madiPortDriver);
            }
        }

        #region privates

        private void OnSrcStateAppliedToHardwareChanged(object sender, EventArgs e)
        {
            GenerateAssembly();
        }

        private void OnDanteSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            GenerateAssembly();
        }

        private void OnConsoleSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            GenerateAssembly();
        }

        #endregion privates
    }
}
