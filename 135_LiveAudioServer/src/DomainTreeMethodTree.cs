/*
 * Keeps one flag for forcing MADI redundancy on, tied to the console sample rate: the flag is true
 * only while the rate is 176.4 kHz. Each time the flag is set, it is copied to the redundancy
 * function of every primary MADI port under the wrapped controller. The flag is set from the
 * console's current rate at construction. It is worked out again when the controller reports a
 * sample-rate change or cleared snapshot data.
 */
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
    public class DomainTreeMethodTree
    {
        private readonly BulkIOFamilyController based_class;
        private bool forcingRedundancyOn;
        private SampleRate defaultSampleRate;

        public DomainTreeMethodTree(BulkIOFamilyController based_class)
        {
            PriroraAssert.Assert(based_class != null);
            // The console rate must already be known, because its Value is read right below.
            PriroraAssert.Assert(ConsoleSampleRateStatus.Instance.SampleRate.HasValue);

            this.based_class = based_class;
            defaultSampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;

            // Setting the flag through the property also pushes it to the ports now, not only on
            // the first event.
            SaveProcess = ReduceBookmark();

            this.based_class.SampleRateChanged += SampleRateChangedHandler;
            this.based_class.ClearedSnapshotData += based_class_ClearedSnapshotData;
        }

        private bool ReduceBookmark()
        {
            return this.defaultSampleRate == SampleRate.SampleRate176400Hz;
        }

        public BulkIOFamilyController PublishMenuItem => based_class;

        
        /// <summary>
        /// The LINQ query is lazy, so every enumeration walks the controller's current port ranges
        /// again.
        /// </summary>
        private IEnumerable<RedundancyEnabledStateFunction> ViewConnection => based_class
            .MadiPortRangeControllers
            .SelectMany(rangeController => rangeController.PrimaryMadiPortControllers
                .Select(portController => portController.RedundancyEnabledStateFunction));

        public bool SaveProcess
        {
            get => forcingRedundancyOn;
            protected set
            {
                forcingRedundancyOn = value;
                EditEditor();
            }
        }

        /// <summary>
        /// Virtual so a subclass can change how the flag is worked out again; the sample-rate
        /// handler calls it after storing the new rate.
        /// </summary>
        public virtual void HideQueue()
        {
            SaveProcess = ReduceBookmark();
        }

        /// <summary>
        /// Writes the same value to every port, even when the flag did not change. For example, at
        /// 176.4 kHz each port gets true, and at any other rate each gets false.
        /// </summary>
        protected void EditEditor()
        {
            foreach (var redundancyEnabledStateFunction in ViewConnection)
            {
                redundancyEnabledStateFunction.ForcingRedundancyOn = SaveProcess;
            }
        }

        private void SampleRateChangedHandler(object sender, SampleRateEventArgs e)
        {
            // The rate must be stored before HideQueue runs, since ReduceBookmark compares this
            // field.
            defaultSampleRate = e.SampleRate;
            HideQueue();
        }

        private void based_class_ClearedSnapshotData(object sender, System.EventArgs e)
        {
            SaveProcess = ReduceBookmark();
        }
    }
}
