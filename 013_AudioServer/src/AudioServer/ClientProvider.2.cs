using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Function object for multi band compressor dynamic filter freq function
    /// </summary>
    class ClientProvider : RealGenericFunction
    {
        // Local variables
        private readonly DeploymentAttribute backend;

        // Constructor defines the function
        public ClientProvider(string uri, int channel, AssignerRegularity regularity, int instance, DeploymentAttribute generatorBackend)
            : base(defaultValue, // Default
                     0, // Min
                     100, // Max
                     double.NaN, // Assignment delta
                     double.NaN, // Keypad delta
                     false // Step with encoder
                     )
        {
            this.backend = generatorBackend;

            // Linear 0 to 100 scale with default 40. Offset grouping shifts linked channels
            // equally, so a slave at 70 with master moving 40 to 50 goes to 80, up to the 100
            // limit.
            SetFunctions(new KnobGenericAssignerFunction(uri, regularity, channel, instance, DisplayAs.HighEr, new[] { "DmpH", "Damp Hi", "ER Damp Hi" }, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.None, KnobGenericAssignerFunction.LinkBehaviour.LinkFollowsAttempt, false, false),
           new OffsetRealSnapshotStorageGenericStorage(this, generatorBackend.AllocateNetwork),
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );

        } // End constructor

        // Define all valid input values
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(40);

        #region Implementation/overrides
        /// <summary>
        /// Has no body and no callers in this class.
        /// </summary>
        private void ReduceView()
        {

        }
        /// <summary>
        /// The backend takes no argument and reads the current value itself.
        /// </summary>
        protected override void UpdateHardware()
        {
            backend.FindFile();
        } // End UpdateHardware
        #endregion
    } // End class
} // End namespace
