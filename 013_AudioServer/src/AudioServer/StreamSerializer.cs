/*
 * Shows, read-only on the assigners, the sync input number the clock control reports for one
 * redundancy rank. It registers itself as a clock-select listener at construction and, on each
 * pushed update, takes the actual MADI port for a MADI source and displays it plus one, matching
 * the one-based numbers DomainStream uses.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.ClockControl;
using PRIRORA.AudioEngineLib.Misc;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;


namespace AudioServer
{
    /// <summary>
    /// Read-only assigner display of the sync input number reported by the clock control.
    /// </summary>
    class StreamSerializer : ReadonlyIntAssignerFunction,
                                   IClockSelectListener
    {
        private readonly SyncSource syncSource;

        /// <summary>
        /// Creates an instance
        /// </summary>
        public StreamSerializer(
            String name,
            Int32 index,
            String[] legends,
            SyncSource syncSource,
            Int32 maximum,
            RedundancyRank rank)
            : base(name, (AssignerRegularity)42, index, 0, maximum)
        {
            this.syncSource = syncSource;

            AddLegends(legends);

            DspEngine.AddCommand.ClockControl.AddClockSelectListener(this, rank);
        }

        void IClockSelectListener.PushedClockSelectHandler(ClockSelectData clockSelect)
        {
            // Stays null for non-MADI sources, so nothing is sent to the displays for them.
            Int32? sampleRateForSource = null;
            if(syncSource == SyncSource.Madi)
            {
                sampleRateForSource = clockSelect.ActualMadiPort;
            }
            else
            {
                // Only MADI sync sources are handled
                ConditionQueue.previousOutput.TraceEvent(TraceEventType.Error, 0, "SyncInputNumberSettingsFunction: Asked to update for source {0} but don't know how to.", syncSource);
            }

            // Int32.MaxValue is treated as not yet known and is not shown; otherwise port 0 is
            // displayed as 1 and port 3 as 4.
            if(sampleRateForSource.HasValue && sampleRateForSource != Int32.MaxValue)
            {
                // Do not send max value (can't tell yet)
                SendToDisplays(new IntValueEventArgs(sampleRateForSource.Value + 1));
            }
        }
    }
}
