using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;

namespace AudioServer
{
    /// <summary>
    /// Function object for test tone frequency
    /// </summary>
    class ActivitySettings : RealGenericFunction
    {
        // Local variables
        private readonly RegistryManager backend;

        // Constructor defines the function
        public ActivitySettings(string uri, AssignerRegularity regularity, int channel, int instance, RegistryManager generatorBackend)
            : base(defaultValue, // Default
                     20.0, // Min
                     20000.0, // Max
                     double.NaN, // Assignment delta
                     double.NaN, // Keypad delta
                     false // Step with encoder
                     )
        {
            // Save reference to backend object
            backend = generatorBackend;

            // Log scale over 20 to 20000 Hz gives each decade equal knob travel, so 1000 Hz, the
            // default, sits at about the midpoint. Values are stored and grouped as factors, so
            // linked channels scale proportionally rather than by offset.
            SetFunctions(new KnobGenericAssignerFunction(
                uri, regularity, channel, instance, DisplayAs.Frequency, PRIRORA.DisplayUtils.StandardLegends.FreqLegends, this, false, ScaleType.Log, double.NaN, double.NaN, 1.0, DisplayUnits.None, KnobGenericAssignerFunction.LinkBehaviour.LinkFollowsAttempt, false, false),
           new FactorRealSnapshotStorageGenericStorage(this, backend.AllocateNetwork),
                new FactorRelativeMasterSlaveGenericGrouping(this)
                );

        } // End constructor

        // Define all valid input values
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1000);

        #region Implementation/overrides
        /// <summary>
        /// Has no body and no callers in this class.
        /// </summary>
        private void ReduceView()
        {

        }

        /// <summary>
        /// Called when the value changes; the backend call takes no argument, so it reads the
        /// current value itself.
        /// </summary>
        protected override void UpdateHardware()
        {
            backend.TestCommand();
        } // End UpdateHardware
        #endregion
    } // End class
} // End namespace
