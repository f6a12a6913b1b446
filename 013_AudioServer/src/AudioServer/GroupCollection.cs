using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function object for Multi Band Compressor Attack function
    /// </summary>
    class GroupCollection : RealGenericFunction
    {
        // Local variables
        private StoreEventArgs backend;
        /// <summary>
        /// Band index passed to the backend, so each band's instance updates only its own band.
        /// </summary>
        private int band;

        // Constructor defines the function
        public GroupCollection(string uri, int channel, AssignerRegularity regularity, int instance, int bandIndex, StoreEventArgs generatorBackend)
            : base(defaultValue, // Default
                     0.5, // Min
                     100.0, // Max
                     double.NaN, // Assignment delta
                     double.NaN, // Keypad delta
                     false // Step with encoder
                     )
        {
            this.backend = generatorBackend;
            this.band = bandIndex;

            // Log scale over 0.5 to 100 gives short attack times fine resolution; the default of
            // 10 sits near the log midpoint. Offset storage and grouping mean linked channels move
            // by the same amount, not in proportion.
            SetFunctions(new KnobGenericAssignerFunction(uri, regularity, channel, instance, DisplayAs.DynamicAttack, PRIRORA.DisplayUtils.StandardLegends.DynAttackLegends, this, false, ScaleType.Log, double.NaN, double.NaN, 1.0, DisplayUnits.None, KnobGenericAssignerFunction.LinkBehaviour.LinkFollowsAttempt, false, false),
           new OffsetRealSnapshotStorageGenericStorage(this, generatorBackend.AllocateNetwork),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );

        } // End constructor

        // Define all valid input values
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(10);

        #region Implementation/overrides
        /// <summary>
        /// Has no body and no callers in this class.
        /// </summary>
        private void ReduceView()
        {

        }

        /// <summary>
        /// Logged at Verbose level with band and value so per-band updates can be traced.
        /// </summary>
        protected override void UpdateHardware()
        {

            StoreEventArgs.generatorHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiBandCompAttackFunction: UpdateHardware(m_band={0}) called with value {1}", this.band, this.CurrentRealValue);

            // Call to external backend
            this.backend.TestConfig(this.band);
        } // End UpdateHardware
        #endregion
    } // End class
} // End namespace
