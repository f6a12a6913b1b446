/*
 * Keeps forced redundancy on every primary MADI port controller of one bulk I/O family controller
 * in step with the console sample rate, forcing it on only at 88.2 kHz. The constructor reads the
 * current rate and sets CheckQueue, whose setter pushes the flag to every
 * RedundancyEnabledStateFunction. It then subscribes to SampleRateChanged and ClearedSnapshotData,
 * and both handlers recompute and push the flag again.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.ConsoleIO;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    public class ReferenceQueueConditionSet
    {
        private readonly BulkIOFamilyController controller;
        private bool forcingRedundancy;
        private SampleRate sampleRate;

        public ReferenceQueueConditionSet(BulkIOFamilyController controller)
        {
            // Preconditions are a non-null controller and a known console sample rate, because the
            // next lines read SampleRate.Value.
            PriroraAssert.Assert(controller != null);
            PriroraAssert.Assert(ConsoleSampleRateStatus.Instance.SampleRate.HasValue);

            this.controller = controller;
            this.sampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            this.CheckQueue = IsRedundancyForcedAtSampleRate();
            this.controller.SampleRateChanged += OnSampleRateChanged;
            this.controller.ClearedSnapshotData += OnClearedSnapshotData;
        }

        private bool IsRedundancyForcedAtSampleRate()
        {
            return sampleRate == SampleRate.SampleRate88Point2kHz;
        }

        public BulkIOFamilyController OrderBookmark
        {
            get { return controller; }
        }

        /// <summary>
        /// Flattens the primary port controllers of every MADI port range controller into one
        /// sequence, and it is re-evaluated on each enumeration.
        /// </summary>
        private IEnumerable<RedundancyEnabledStateFunction> RedundancyEnabledStateFunctions
        {
            get
            {
                return
                    this.controller.MadiPortRangeControllers.SelectMany(
                        populator => populator.PrimaryMadiPortControllers.Select(it => it.RedundancyEnabledStateFunction));
            }
        }

        public bool CheckQueue
        {
            get { return forcingRedundancy; }
            // The setter pushes the flag to the port functions even when the value has not
            // changed. This lets a snapshot clear re-apply the forcing.
            protected set
            {
                forcingRedundancy = value;
                DeleteVector();
            }
        }

        /// <summary>
        /// OnSampleRateChanged goes through this virtual method, so a subclass can extend the
        /// reaction to a rate change; OnClearedSnapshotData does not call it.
        /// </summary>
        public virtual void CheckPane()
        {
            this.CheckQueue = IsRedundancyForcedAtSampleRate();
        }

        protected void DeleteVector()
        {
            foreach (RedundancyEnabledStateFunction function in this.RedundancyEnabledStateFunctions)
            {
                function.ForcingRedundancyOn = CheckQueue;
            }
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The new rate is stored before CheckPane, because IsRedundancyForcedAtSampleRate
            // reads this field.
            sampleRate = e.SampleRate;
            CheckPane();
        }

        private void OnClearedSnapshotData(object sender, System.EventArgs e)
        {
            this.CheckQueue = IsRedundancyForcedAtSampleRate();
        }
    }
}
