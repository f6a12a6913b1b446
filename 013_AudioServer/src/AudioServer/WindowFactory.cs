using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common;
using System.Collections.Generic;
using DialogService = AudioServer.BitmapTable;

namespace AudioServer
{
    /// <summary>
    /// Deals with slave meter allocation
    /// </summary>
    class WindowFactory
    {
        /// <summary>
        /// All slave meters
        /// </summary>
        private readonly HashSet<DialogService> allMeters = new HashSet<DialogService>();

        /// <summary>
        /// Current list of free slave meters
        /// </summary>
        private readonly HashSet<DialogService> freeMeters = new HashSet<DialogService>();

        /// <summary>
        /// Current list of slave meters in use - these have no Dsp allocated
        /// </summary>
        private readonly HashSet<DialogService> usedMeters = new HashSet<DialogService>();

        /// <summary>
        /// Current list of slave meters in use - these also have Dsp allocated
        /// </summary>
        private readonly HashSet<DialogService> usedMetersWithDsp = new HashSet<DialogService>();

        /// <summary>
        /// Object used for locking all of the above collections
        /// </summary>
        private readonly object meterLock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowFactory()
        {
            // Every effects rack meter id is created once here and starts free, so allMeters is
            // the fixed set of meters this pool will ever accept.
            foreach(int id in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerSlaveRackMeter))
            {
                var meter = new DialogService(AssignerRegularity.PerSlaveRackMeter, id);
                this.allMeters.Add(meter);
                this.freeMeters.Add(meter);
            }
        }

        /// <summary>
        /// Allocate meters for the specified number of slots. 
        /// If allocate is not true, the meters are reserved without allocating their dsp
        /// </summary>
        /// <param name="slots">Number of slots in the rack</param>
        /// <param name="meters">List of meters allocated for this rack</param>
        /// <param name="allocate">If true, also allocate dsp for the meters</param>
        /// <returns>True if the meters (and any requested dsp) were allocated, false otherwise</returns>
        public bool QuoteActivity(int slots, out List<DialogService> meters, bool allocate)
        {
            var successfulAllocation = true;

            meters = null;

            lock (this.meterLock)
            {
                // All-or-nothing: if fewer meters are free than requested, none are handed out and
                // meters stays null.
                if (this.freeMeters.Count < slots)
                {
                    successfulAllocation = false;
                    
                    TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "Failed to get {0} meters for rack slot as only {1} free", slots, this.freeMeters.Count);
                }
                else
                {
                    // Meters remain in the free set until every DSP allocation has succeeded, so a
                    // failed request leaves the pool unchanged.
                    meters = this.freeMeters.Take(slots).ToList();

                    if(allocate)
                    {
                        foreach (var meter in meters)
                        {
                            // Every meter is still tried after a failure, so each DSP failure gets
                            // its own trace line.
                            if (!meter.SortMenu())
                            {
                                successfulAllocation = false;
                                TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "Failed to allocate DSP for effects rack meter");
                            }
                        }
                    }

                    if (successfulAllocation)
                    {
                        this.freeMeters.ExceptWith(meters);
                        if (allocate)
                        {
                            this.usedMetersWithDsp.UnionWith(meters);
                        }
                        else
                        {
                            this.usedMeters.UnionWith(meters);
                        }
                    }
                    else
                    {
                        foreach (var meter in meters)
                        {
                            // Releases DSP on every taken meter, including any that failed or were
                            // never allocated, so a partial allocation does not keep its
                            // resources.
                            meter.ProcessControl();
                        }

                        // On failure the caller gets an empty list rather than null, which tells
                        // it apart from the not-enough-free-meters case.
                        meters.Clear();
                    }
                }
            }

            return successfulAllocation;
        }

        /// <summary>
        /// Free specified meters
        /// </summary>
        /// <param name="meters">Meters to free</param>
        public void DisposeStream(List<DialogService> meters)
        {
            lock (this.meterLock)
            {
                foreach (var meter in meters)
                {
                    // Meters from outside the pool are only traced. Meters that are already free
                    // are released and re-added, and since freeMeters is a set this does not
                    // duplicate them.
                    if (this.allMeters.Contains(meter))
                    {
                        // Free DSP
                        meter.ProcessControl();
                        // Take out of in use lists
                        this.usedMetersWithDsp.Remove(meter);
                        // Removing from both used sets means the caller does not need to know
                        // whether the meter had DSP.
                        this.usedMeters.Remove(meter);
                        // Put to unused list.
                        this.freeMeters.Add(meter);
                    }
                    else
                    {
                        TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "SlaveMeterManager FreeMeters called with invalid meter {0}", meter);
                    }
                }
            }
        }

        /// <summary>
        /// Moves reserved meters without DSP into the with-DSP set. Meters not in the reserved set
        /// count as a failure.
        /// </summary>
        public bool BatchBuildEmulator(List<DialogService> meters)
        {
            var result = true;
            lock (this.meterLock)
            {
                foreach (var meter in meters)
                {
                    if (this.usedMeters.Contains(meter))
                    {
                        // A failed allocation leaves the meter reserved without DSP and the loop
                        // carries on with the remaining meters.
                        if(meter.SortMenu())
                        {
                            this.usedMeters.Remove(meter);
                            this.usedMetersWithDsp.Add(meter);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                        TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "SlaveMeterManager AllocateDsp called with invalid meter {0}", meter);
                    }
                }
            }

            // On any failure, every meter in the list goes back to reserved-without-DSP. This runs
            // after the lock is released, and DeployCommand takes the lock again itself.
            if(!result)
            {
                DeployCommand(meters);
            }

            return result;
        }

        /// <summary>
        /// Releases DSP and moves meters back to reserved-without-DSP. Meters that are free or
        /// already without DSP are skipped silently; only unknown meters are traced.
        /// </summary>
        public void DeployCommand(List<DialogService> meters)
        {
            lock (this.meterLock)
            {
                foreach (var meter in meters)
                {
                    if (this.usedMetersWithDsp.Contains(meter))
                    {
                        // Deallocate dsp
                        meter.ProcessControl();
                        // Put to in use list without dsp
                        this.usedMetersWithDsp.Remove(meter);
                        this.usedMeters.Add(meter);
                    }
                    else if (!this.allMeters.Contains(meter))
                    {
                        TextFileEditor.activeKeywords.TraceEvent(TraceEventType.Error, 0, "SlaveMeterManager DeallocateDsp called with invalid meter {0}", meter);
                    }
                }
            }
        }

        public int ReplacePage()
        {
            int count;
            lock (this.meterLock)
            {
                // Counts every meter in use, with or without DSP; free meters are excluded.
                count = this.usedMetersWithDsp.Count + this.usedMeters.Count;
            }

            return count;
        }

        public int UpdateStub()
        {
            int count = 0;
            lock (this.meterLock)
            {
                // Counts only the in-use meters that currently hold DSP.
                count = this.usedMetersWithDsp.Count;
            }
            return count;
        }
    }
}
