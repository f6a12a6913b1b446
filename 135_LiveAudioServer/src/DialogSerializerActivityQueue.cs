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
    /// <summary>
    /// Manages forcing redundancy of the MADI ports.
    /// </summary>
    public class DialogSerializerActivityQueue
    {
        private readonly BulkIOFamilyController familyController;
        private bool forcingRedundancyOn;
        private SampleRate sampleRate;

        /// <summary>
        /// Initialises a new instance of the <see cref="DialogSerializerActivityQueue"/> class.
        /// </summary>
        /// <param name="controller">
        /// Bulk IO family controller.
        /// </param>
        public DialogSerializerActivityQueue(BulkIOFamilyController controller)
        {
            // The current sample rate is read from the console status during construction, so it
            // must already be known when an instance is created.
            PriroraAssert.Assert(controller != null);
            PriroraAssert.Assert(ConsoleSampleRateStatus.Instance.SampleRate.HasValue);

            familyController = controller;
            sampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            // Setting the property rather than the field also pushes the initial state to every
            // redundancy function.
            ClearAction = ShouldForceRedundancy();

            // Handlers are attached after the initial state is applied, and they are never
            // detached, so the controller keeps this instance alive.
            familyController.SampleRateChanged += OnSampleRateChanged;
            familyController.ClearedSnapshotData += OnClearedSnapshotData;
        }

        private bool ShouldForceRedundancy()
        {
            // Redundancy is forced only at 192 kHz; every other rate clears the forcing.
            return sampleRate == SampleRate._192K;
        }

        /// <summary>
        /// Gets the owner family controller.
        /// </summary>
        public BulkIOFamilyController ReplaceQueue => familyController;

        /// <summary>
        /// Evaluated lazily on each use, so ports added to the controller later are included the
        /// next time the state is applied.
        /// </summary>
        private IEnumerable<RedundancyEnabledStateFunction> RedundancyFunctions =>
            familyController.MadiPortRangeControllers.SelectMany(
                c => c.PrimaryMadiPortControllers.Select(d => d.RedundancyEnabledStateFunction));

        /// <summary>
        /// Gets or sets a value indicating whether redundancy is being forced "on" by this controller instance.
        /// </summary>
        public bool ClearAction
        {
            get
            {
                return forcingRedundancyOn;
            }

            // Every assignment reapplies the state to all functions, even when the value has not
            // changed.
            protected set
            {
                forcingRedundancyOn = value;
                InsertPath();
            }
        }

        /// <summary>
        /// Re-evaluates whether redundancy has to be forced on for the current sample rate.
        /// </summary>
        public virtual void ExtractComponent()
        {
            ClearAction = ShouldForceRedundancy();
        }

        /// <summary>
        /// Applies the current forcing state to all redundancy functions.
        /// </summary>
        protected void InsertPath()
        {
            foreach (RedundancyEnabledStateFunction function in RedundancyFunctions)
            {
                function.ForcingRedundancyOn = ClearAction;
            }
        }

        private void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The cached rate is updated before re-evaluation because ShouldForceRedundancy reads
            // the field, not the event.
            sampleRate = e.SampleRate;
            ExtractComponent();
        }

        private void OnClearedSnapshotData(object sender, System.EventArgs e)
        {
            // Clearing snapshot data may reset the per-port flags, so the rate-derived state is
            // reapplied.
            ClearAction = ShouldForceRedundancy();
        }
    }
}
