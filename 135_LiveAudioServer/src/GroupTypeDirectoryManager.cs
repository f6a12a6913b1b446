/*
 * Keeps the forced-redundancy flag on every primary MADI port of one bulk I/O family controller in
 * line with the console sample rate. The flag is on at 96 kHz and off at any other rate. It is
 * recomputed in the constructor, on the controller's SampleRateChanged event and on its
 * ClearedSnapshotData event. Every assignment through AddStore's setter writes the value straight
 * to each port's RedundancyEnabledStateFunction. Subclasses can override PublishRegistry to change
 * what happens on a rate change.
 */
namespace LiveAudioServer
{
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.ConsoleIO;
    using PRIRORA.NetworkTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.IODevice;
    using PRIRORA.UtilsLib;

    public class GroupTypeDirectoryManager
    {
        private readonly BulkIOFamilyController controller;
        private bool forcingRedundancyOn;
        private SampleRate sampleRate;

        public GroupTypeDirectoryManager(BulkIOFamilyController controller)
        {
            // Preconditions: a controller must be given and the console sample rate must already
            // be known, because its value is read on the next lines.
            PriroraAssert.Assert(controller != null);
            PriroraAssert.Assert(ConsoleSampleRateStatus.Instance.SampleRate.HasValue);

            this.controller = controller;
            this.sampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            // Set through the property so that the ports receive the initial value during
            // construction.
            AddStore = IsHighSampleRate();

            // After subscribing, the controller's events hold a reference to this object and
            // invoke it on later changes.
            this.controller.SampleRateChanged += OnSampleRateChanged;
            this.controller.ClearedSnapshotData += OnClearedSnapshotData;
        }

        private bool IsHighSampleRate()
        {
            // Only exactly 96 kHz counts as high; every other rate, lower or otherwise, yields
            // false.
            return sampleRate == SampleRate.SampleRate96K;
        }

        public BulkIOFamilyController ProcessStore
        {
            get { return controller; }
        }

        /// <summary>
        /// Flattens every primary port of every MADI port range into one sequence. It is
        /// re-evaluated on each use, so ports present at the time of writing are the ones updated.
        /// </summary>
        private IEnumerable<RedundancyEnabledStateFunction> RedundancyEnabledStateFunctions
        {
            get
            {
                return controller.MadiPortRangeControllers.SelectMany(
                        range => range.PrimaryMadiPortControllers.Select(port => port.RedundancyEnabledStateFunction));
            }
        }

        public bool AddStore
        {
            get { return forcingRedundancyOn; }
            // Writes to all ports on every assignment, even when the value is unchanged.
            protected set
            {
                forcingRedundancyOn = value;
                SaveImage();
            }
        }

        /// <summary>
        /// Virtual hook reached only from the sample-rate path; the cleared-snapshot handler sets
        /// the flag directly and does not go through an override.
        /// </summary>
        public virtual void PublishRegistry()
        {
            AddStore = IsHighSampleRate();
        }

        protected void SaveImage()
        {
            foreach (RedundancyEnabledStateFunction item in RedundancyEnabledStateFunctions)
            {
                item.ForcingRedundancyOn = AddStore;
            }
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The stored rate is updated first so that IsHighSampleRate sees the new value.
            sampleRate = e.SampleRate;
            PublishRegistry();
        }

        private void OnClearedSnapshotData(object sender, EventArgs e)
        {
            // After snapshot data is cleared, the rate-derived value is written back to all ports,
            // replacing whatever the cleared state left.
            AddStore = IsHighSampleRate();
        }
    }
}
