/*
 * Holds the microphone sensitivity of a Fenledex meter block as a real value that starts at 2.45.
 * A knob assigner function shows it as a gain, snapshot storage keeps it in the block's
 * AutoSection and master/slave grouping links it. Each hardware update logs the value and asks the
 * block to apply it.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Mic sensitivity function.
    /// </summary>
    class PackageInfo : RealGenericFunction
    {
        /// <summary>
        /// Shared start value of 2.45, passed first to the base constructor.
        /// </summary>
        private static readonly RealValueEventArgs optionsToken = new RealValueEventArgs(2.45);

        private static readonly string[] nextUri = new string[]
        {
            "MicS", "Mic Sens", "Mic Sensitivity",
        };

        private readonly FenledexMeterBlock valuesToken;

        #region Constructors

        public PackageInfo(
          string nameToken,
          int reasonCount,
          AssignerRegularity syncObjectLength,
          int activeKeywords,
          FenledexMeterBlock activeNames)
          : base(
            optionsToken,
            1e-3,
            double.MaxValue,
            double.NaN,
            double.NaN,
            false)
        {
            this.valuesToken = activeNames;

            this.SetFunctions(
              new KnobGenericAssignerFunction(
                nameToken,
                syncObjectLength,
                reasonCount,
                activeKeywords,
                DisplayAs.DisplayAsGain,
                nextUri,
                this,
                false),
              new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
              new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Handles the automate value logic.
        /// </summary>
        protected override void UpdateHardware()
        {
            FenledexMeterBlock.TraceSource.TraceEvent(
                TraceEventType.Verbose,
                0,
                "FenledexMeterMicSensitivityFunction: Update Hardware called with value {0}",
                this.CurrentRealValue.RealValue);
            // No value is passed here; the block reads the new sensitivity itself.
            this.valuesToken.UpdateMicSensitivity();
        }
        #endregion
    }
}
