/*
 * Holds the calibration mode setting of a Fenledex meter block as an enum value that starts at
 * Uncalibrated. The constructor wires in an enum assigner function for console control, snapshot
 * storage in the block's AutoSection and master/slave grouping. Whenever the value reaches
 * hardware, UpdateHardware hands control back to the owning block, which applies the mode and
 * refreshes its auto-calibration state.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Generic enum function class
    /// </summary>
    class FenledexMeterCalibrationModeFunction : EnumGenericFunction<FenledexMeterCalibrationMode>
    {
        /// <summary>
        /// Shared event args for the Uncalibrated value, passed to the base constructor as the
        /// starting value of every instance.
        /// </summary>
        private static readonly EnumValueEventArgs<FenledexMeterCalibrationMode> rootId = EnumValueEventArgs<FenledexMeterCalibrationMode>.GetEnumValueEventArgs(FenledexMeterCalibrationMode.Uncalibrated);
        private const FenledexMeterCalibrationMode currentReason = FenledexMeterCalibrationMode.Uncalibrated;

        private static readonly string[] nextUri = new string[]
        {
            "CbMd", "Calib Mode",
        };

        /// <summary>
        /// Owning meter block, taken from the constructor's last argument; UpdateHardware calls
        /// back into it.
        /// </summary>
        private readonly FenledexMeterBlock valuesToken;

        #region Constructors

        public FenledexMeterCalibrationModeFunction(
          string nameToken,
          int reasonCount,
          AssignerRegularity syncObjectLength,
          int activeKeywords,
          FenledexMeterBlock activeNames)
          : base(rootId)
        {
            this.valuesToken = activeNames;
            this.SetFunctions(
              new EnumGenericAssignerFunction<FenledexMeterCalibrationMode>(nameToken, syncObjectLength, reasonCount, activeKeywords, nextUri, this, DisplayAs.DisplayAsEnum),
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
                "FenledexMeterCalibrationModeFunction: Update Hardware called with value {0}",
                this.CurrentEnumValue.EnumValue);
            // The mode is applied first, and the two following calls then refresh the
            // auto-calibration level's editability and enabled status after each mode change.
            this.valuesToken.UpdateCalibrationMode();
            this.valuesToken.UpdateAutoCibrationLevelEditability();
            this.valuesToken.UpdateAutoCalibrationEnabledStatus();
        }
        #endregion
    }
}
