/*
 * Holds the on/off auto-calibration switch of a Fenledex meter block, starting as false. It is
 * exposed through a switch assigner function with four names, stored in snapshots of the block's
 * AutoSection and linked through master/slave grouping. On each hardware update the block applies
 * auto-calibration and refreshes its enabled status.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Generic bool function class
    /// </summary>
    class LineHelper : BoolGenericFunction
    {
        /// <summary>
        /// Starting value handed to the base constructor: false, so the switch begins off.
        /// </summary>
        private static readonly BoolValueEventArgs optionsToken = BoolValueEventArgs.False;

        private static readonly string[] nextUri = new string[]
        {
            "Clb", "Calib", "Calibrate", "Calibrate (Z, Fast)",
        };
        private readonly FenledexMeterBlock valuesToken;

        #region Constructors

        public LineHelper(
          string nameToken,
          int reasonCount,
          AssignerRegularity syncObjectLength,
          int activeKeywords,
          FenledexMeterBlock activeNames)
          : base(optionsToken, false)
        {
            this.valuesToken = activeNames;

            // The assigner takes the regularity before the count, the reverse of this
            // constructor's parameter order.
            this.SetFunctions(
              new SwitchGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, nextUri, this),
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
                "FenledexMeterAutoCalibrationFunction: Update Hardware called with value {0}",
                this.CurrentBoolValue);
            // Auto-calibration is applied before its enabled status is refreshed.
            this.valuesToken.UpdateAutoCalibration();
            this.valuesToken.UpdateAutoCalibrationEnabledStatus();
        }
        #endregion
    }
}
