/*
 * Tracks the console sample rate and pushes a "forcing redundancy" flag onto the redundancy
 * function of every primary MADI port. The constructor reads the starting rate and applies the
 * flag to all ports. Only then does it subscribe to the controller's sample-rate and
 * snapshot-cleared events. Each handler recomputes the flag from the stored rate. Every assignment
 * to the flag re-applies it to all ports, even when the value has not changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ConsoleIO;

namespace LiveAudioServer
{
    /// <summary>
    /// A class that sits between the sample rate and bulk IO controller to handle the redundancy enforcing when switching
    /// between 96kHz and 88.2kHz.
    /// </summary>
    public class DialogListActivityService
    {
        private readonly BulkIOFamilyController bulkIOController;

        /// <summary>
        /// Preconditions: the controller must be non-null and the status must already carry a rate,
        /// or the asserts fire.
        /// </summary>
        public DialogListActivityService(BulkIOFamilyController controller, ConsoleSampleRateStatus sampleRateStatus)
        {
            PriroraAssert.Assert((Object) controller != null);
            PriroraAssert.Assert(sampleRateStatus.SampleRate.HasValue);

            bulkIOController = controller;
            // This must be assigned before the flag is computed on the next line, because
            // IsRateForcingRedundancy reads this field.
            currentSampleRate = sampleRateStatus.SampleRate.Value;

            SelectActivatorAndClonePane = IsRateForcingRedundancy();

            bulkIOController.SampleRateChanged += OnSampleRateChanged;
            bulkIOController.ClearedSnapshotData += OnClearedSnapshotData;
        }

        private bool IsRateForcingRedundancy()
        {
            // Only 88.2 kHz forces redundancy. Any other rate, for example 96 kHz, yields false
            // and releases the forcing.
            return currentSampleRate == SampleRate.Rate88Point2KHz;
        }

        public BulkIOFamilyController SortDialogAndClonePane
        {
            get { return bulkIOController; }
        }

        private bool forcingRedundancy;

        private IEnumerable<RedundancyEnabledStateFunction> RedundancyEnabledStateFunctions
        {
            // Flattens the primary ports of every MADI range into one sequence. It is re-evaluated
            // on each enumeration, so it reflects the ports present at that moment.
            get { return bulkIOController.MadiPortRangeControllers.SelectMany(range => range.PrimaryMadiPortControllers.Select(port => port.RedundancyEnabledStateFunction)); }
        }

        private SampleRate currentSampleRate;

        /// <summary>
        /// Is this controller currently forcing redundancy because of the rate?
        /// </summary>
        public bool SelectActivatorAndClonePane
        {
            get { return forcingRedundancy; }
            // The setter has no change check, so assigning the same value still rewrites every
            // port function.
            protected set
            {
                forcingRedundancy = value;

                EditControlAndClonePane();
            }
        }

        /// <summary>
        /// Virtual, so a subclass can change how the flag is recomputed when the rate changes.
        /// </summary>
        public virtual void SplitComponentAndClonePane()
        {
            SelectActivatorAndClonePane = IsRateForcingRedundancy();
        }

        /// <summary>
        /// Iterates over all redundancy enabled state functions
        /// </summary>
        protected void EditControlAndClonePane()
        {
            foreach (RedundancyEnabledStateFunction function in RedundancyEnabledStateFunctions)
            {
                function.ForcingRedundancyOn = SelectActivatorAndClonePane;
            }
        }

        private void OnSampleRateChanged(Object sender, SampleRateEventArgs e)
        {
            // The new rate is stored before recomputing, so the check sees it.
            currentSampleRate = e.SampleRate;
            SplitComponentAndClonePane();
        }

        private void OnClearedSnapshotData(Object sender, EventArgs e)
        {
            // Re-applies the flag computed from the current rate after the controller's snapshot
            // data is cleared.
            SelectActivatorAndClonePane = IsRateForcingRedundancy();
        }
    }
}
