/*
 * Shows the power supply state for one DSP rank as one read-only LED per PSU rank: green when OK
 * and orange on fault. The LEDs start with invalid output and become valid only once
 * HandleConnectedStateChanged reports the DSP as connected. The constructor subscribes to the
 * audio engine's PSU status event. The handler drops events for the other DSP rank and updates the
 * LED of the reporting PSU rank.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using Redundancy = PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.AudioServer.CentreSectionLib
{
    public class DspPsuStatusMonitor
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(nameof(DspPsuStatusMonitor));

        private static readonly LedValueEventArgs OkLed =
           LedValueEventArgs.Create(LedStatus.On, LedColourType.Green);

        private static readonly LedValueEventArgs FaultLed =
            LedValueEventArgs.Create(LedStatus.On, LedColourType.Orange);

        private readonly Redundancy.RedundancyRank dspRank;
        private readonly Dictionary<Redundancy.RedundancyRank, ReadonlyLedAssignerFunction> psuFunctions;
        private const string TracePrefix = "DspPsuStateChanged - Dsp Psu Status - ";

        public DspPsuStatusMonitor(Redundancy.RedundancyRank dspRank)
        {
            this.dspRank = dspRank;

            // Capacity matches the number of PSU ranks, since one entry is added for each.
            this.psuFunctions = new Dictionary<Redundancy.RedundancyRank, ReadonlyLedAssignerFunction>(
                DspPsuStatusMessageHandler.PsuRedundancyRanks.Length);

            foreach (Redundancy.RedundancyRank psuRank in DspPsuStatusMessageHandler.PsuRedundancyRanks)
            {
                // Each LED is named from both ranks, with the DSP rank name and "Dsp" first, then
                // the PSU rank name and "Psu". It starts showing the OK colour.
                this.psuFunctions[psuRank] = new ReadonlyLedAssignerFunction(GetFunctionName(dspRank, psuRank), AssignerRegularity.PerConsole, 0, 0, OkLed);
                // Output stays invalid until a connection is reported, so nothing is shown for a
                // DSP that is not reachable.
                this.psuFunctions[psuRank].SetOutputValidity(OutputValidity.OutputInvalid, prepareAgain: true);
            }

            AudioEngineLib.AudioEngine.Instance.DspPsuStatusMessageHandler.DspPsuStatusChanged += this.DspPsuStatusMessageHandlerDspPsuStatusChanged;
        }

        public void HandleConnectedStateChanged(bool dspConnected)
        {
            foreach (Redundancy.RedundancyRank psuRank in DspPsuStatusMessageHandler.PsuRedundancyRanks)
            {
                this.psuFunctions[psuRank].SetOutputValidity(
                    dspConnected ? OutputValidity.OutputValid : OutputValidity.OutputInvalid,
                    prepareAgain: true);
            }
        }

        private void DspPsuStatusMessageHandlerDspPsuStatusChanged(
            object sender,
            DspPsuStatusEventArgs e)
        {
            // Every monitor receives every PSU event, so this check keeps each monitor to its own
            // DSP rank.
            if (e.DspPsuStatus.DspRedundencyRank == this.dspRank)
            {
                Redundancy.RedundancyRank rank = e.DspPsuStatus.PsuRedundancyRank;
                bool state = e.DspPsuStatus.State;

                // A true state means fault and shows orange. A PSU rank that is not in
                // PsuRedundancyRanks has no entry, so this lookup would throw
                // KeyNotFoundException.
                this.psuFunctions[rank].SendToDisplays(state ? FaultLed : OkLed);

                Tracer.TraceEvent(TraceEventType.Information, 0,
                    PRIRORA.AudioServer.CentreSectionLib.DspPsuStatusMonitor.TracePrefix +
                    DspPsuStatusMessageHandler.TraceMessageBuilder(e.DspPsuStatus));
            }
        }

        public static string GetFunctionName(
            Redundancy.RedundancyRank dspRank,
            Redundancy.RedundancyRank psuRank)
        {
            System.Text.StringBuilder nameBuilder = new System.Text.StringBuilder();
            // For example, if the name lookup returns "Main" and "Backup", then a Main DSP with a
            // Backup PSU gives "MainDspBackupPsu".
            nameBuilder.Append(DspPsuStatusMessageHandler.GetRedundancyRankName(dspRank));
            nameBuilder.Append("Dsp");
            nameBuilder.Append(DspPsuStatusMessageHandler.GetRedundancyRankName(psuRank));
            nameBuilder.Append("Psu");

            return nameBuilder.ToString();
        }
    }
}
