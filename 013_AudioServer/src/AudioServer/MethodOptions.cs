/*
 * Holds the frequency weighting of a Fenledex meter block as an enum value that starts at A. It is
 * exposed to the console through an enum assigner function, stored in snapshots of the block's
 * AutoSection and linked through master/slave grouping. Each hardware update logs the value and
 * asks the block to apply the weighting.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Generic enum function class
    /// </summary>
    class MethodOptions : EnumGenericFunction<FenledexMeterFWeight>
    {
        /// <summary>
        /// Starting value for the base constructor: weighting A.
        /// </summary>
        private static readonly EnumValueEventArgs<FenledexMeterFWeight> rootId = EnumValueEventArgs<FenledexMeterFWeight>.GetEnumValueEventArgs(FenledexMeterFWeight.A);
        private const FenledexMeterFWeight currentReason = FenledexMeterFWeight.A;

        private static readonly string[] nextUri = new string[]
        {
            "FWgt", "FreqWght", "Freq Weight",
        };
        private readonly FenledexMeterBlock valuesToken;

        #region Constructors

        public MethodOptions(
          string nameToken,
          int reasonCount,
          AssignerRegularity syncObjectLength,
          int activeKeywords,
          FenledexMeterBlock activeNames)
          : base(rootId)
        {
            this.SetFunctions(
              new EnumGenericAssignerFunction<FenledexMeterFWeight>(nameToken, syncObjectLength, reasonCount, activeKeywords, nextUri, this, DisplayAs.DisplayAsEnum),
              new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
              new LinkToMasterSlaveGenericGrouping(this));
            // Set after SetFunctions. UpdateHardware dereferences this field, so a hardware update
            // reached before this line would fail with a null reference.
            this.valuesToken = activeNames;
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
                "FenledexMeterFWeightFunction: Update Hardware called with value {0}",
                this.CurrentEnumValue.EnumValue);

            valuesToken.UpdateFWeight();
        }
        #endregion
    }
}
