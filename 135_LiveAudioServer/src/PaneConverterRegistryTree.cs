/*
 * MEF exports this shared component, which works out the MADI channel-count limit for
 * Live2Broadcast compatibility when the Dante device or either sample rate changes. A Dante
 * sample-rate change, a Dante device change or a console sample-rate change each calls InsertPane.
 * InsertPane reads the limit from UnregisterEditor and, when a limit exists, writes one
 * information trace per primary MADI port driver. The limit is the smaller of the console's and
 * the Dante Expansion's channel counts at their current rates, and it applies only on a console or
 * when running as one.
 */
using AudioEngine;
using PRIRORA.DanteBulkIO;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using Math = System.Math;

namespace LiveAudioServer
{
    /// <summary>
    /// Manages the Madi port channel count imposition for Live2Broadcast compatibility.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PaneConverterRegistryTree
    {
        [ImportingConstructor]
        private PaneConverterRegistryTree(DanteExpansionMadiDriver madiDriver, ConsoleSampleRateStatus consoleSampleRateStatus)
        {
            this.madiDriver = madiDriver;
            this.consoleSampleRateStatus = consoleSampleRateStatus;
            // The two Dante statuses are static, shared objects, so this instance stays subscribed
            // to them for its whole life.
            DanteSampleRateStatus.keywordsCount += OnDanteSampleRateChanged;
            DanteDeviceStatus.childUrl += OnDanteDeviceChanged;
            this.consoleSampleRateStatus.keywordsCount += OnConsoleSampleRateChanged;
        }

        /// <summary>
        /// Returns the sample rate status of the Live Dante Expansion.
        /// </summary>
        private static IODevice.PathTreeRegistryTree DanteSampleRateStatus
        {
            get
            {
                return GroupToken.DisableDrive.PrintLine;
            }
        }

        private static IODevice.AddinEditorRegistryTree DanteDeviceStatus
        {
            get
            {
                return GroupToken.DisableDrive.ViewActivator;
            }
        }

        /// <summary>
        /// Calculates number of channels to set based upon device capabilities and computer platform
        /// </summary>
        public ushort? UnregisterEditor
        {
            get
            {
                // Off a console, and not pretending to be one, there is no limit, so InsertPane
                // returns at once.
                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                {
                    // Both counts come from each status's current value, so the limit follows the
                    // latest rates; for example, counts of 64 and 56 give 56.
                    return Math.Min(consoleSampleRateStatus.QuoteSymbol.MadiConnectionChannelCount(), DanteSampleRateStatus.QuoteSymbol.MadiConnectionChannelCount());
                }
                return null;
            }
        }

        /// <summary>
        /// Reports the restricted channel count imposed on each primary Madi port.
        /// </summary>
        public void InsertPane()
        {
            var limitOnChannelCount = UnregisterEditor;
            if (!limitOnChannelCount.HasValue)
            {
                return;
            }
            // One trace line for each primary MADI port driver of the Dante Expansion driver.
            foreach (var portDriver in madiDriver.PrimaryMadiPortDrivers)
            {
                madiDriver.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Imposing restricted channel count on {0}.", portDriver);
            }
        }

        /// <summary>
        /// All three handlers ignore their arguments and rerun the same check.
        /// </summary>
        private void OnDanteDeviceChanged(object sender, System.EventArgs e)
        {
            InsertPane();
        }

        private void OnDanteSampleRateChanged(object sender, IODevice.SelectionSiteRegistryTree e)
        {
            InsertPane();
        }

        private void OnConsoleSampleRateChanged(object sender, IODevice.SelectionSiteRegistryTree e)
        {
            InsertPane();
        }

        private readonly DanteExpansionMadiDriver madiDriver;

        private readonly ConsoleSampleRateStatus consoleSampleRateStatus;
    }
}
