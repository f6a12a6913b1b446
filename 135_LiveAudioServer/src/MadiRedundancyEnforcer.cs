/*
 * Keeps MADI port redundancy forced on while the sample rate is 96 kHz and releases it at any
 * other rate. The enforcer caches the rate, starting from the console's current rate. The
 * IsForcingRedundancy setter immediately writes the new flag to the redundancy function of every
 * primary port across all of the controller's port ranges. The controller's sample rate event
 * updates the cached rate and re-evaluates the flag, and clearing snapshot data re-applies the
 * flag for the cached rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class MadiRedundancyEnforcer
    {


        private readonly BulkIOFamilyController controller;
        private bool isForcingRedundancy;
        private SampleRate sampleRate;


        public MadiRedundancyEnforcer(BulkIOFamilyController controller)
        {
            // Both asserts must hold, because the console's sample rate is read through Value just
            // below and must already be known when the enforcer is built.
            PriroraAssert.Assert(controller != null);
            PriroraAssert.Assert(ConsoleSampleRateStatus.Instance.SampleRate.HasValue);
            this.controller = controller;
            sampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            // Assigned through the property so the initial flag reaches the port functions at
            // once.
            IsForcingRedundancy = ShouldForceRedundancy();

            this.controller.SampleRateChanged += OnSampleRateChanged;
            this.controller.ClearedSnapshotData += OnClearedSnapshotData;
        }


        private bool ShouldForceRedundancy()
        {
            return sampleRate == SampleRate.Rate96000;
        }

        public BulkIOFamilyController Controller
        {
            get { return controller; }
        }

        /// <summary>
        /// Flattens the port ranges to their primary ports and takes each port's redundancy
        /// function; the query is evaluated anew each time it is enumerated.
        /// </summary>
        private IEnumerable<RedundancyEnabledStateFunction> RedundancyFunctions
        {
            get { return controller.MadiPortRangeControllers.SelectMany(rangeController => rangeController.PrimaryMadiPortControllers.Select(portController => portController.RedundancyEnabledStateFunction)); }
        }

        public bool IsForcingRedundancy
        {
            get { return isForcingRedundancy; }
            protected set
            {
                isForcingRedundancy = value;
                ApplyForcingRedundancy();
            }
        }

        public virtual void UpdateForcingRedundancy()
        {
            IsForcingRedundancy = ShouldForceRedundancy();
        }

        protected void ApplyForcingRedundancy()
        {
            foreach (RedundancyEnabledStateFunction redundancyEnabledStateFunction in RedundancyFunctions)
                redundancyEnabledStateFunction.ForcingRedundancyOn = IsForcingRedundancy;
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            sampleRate = e.SampleRate;
            UpdateForcingRedundancy();
        }


        private void OnClearedSnapshotData(object sender, EventArgs e)
        {
            IsForcingRedundancy = ShouldForceRedundancy();
        }
    }
}
