/*
 * Defines a real-valued knob function with transient legends, limited to 1–11 on a linear scale
 * with a default of 1. Construction keeps the stream and passes SetFunctions a Knob | Twin knob
 * assigner, an offset-based snapshot storage at the stream's AutoSection, and an offset-based
 * relative master/slave grouping. FormatSolution rescales the current value onto 0–100, and
 * UpdateHardware forwards to the stream's GenerateConfig.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.AssignerLib.Helpers.DisplayMask;

namespace AudioServer
{
    class MemoryProvider : RealGenericFunction
    {
        #region Data Members
        /// <summary>
        /// These constants equal the 1 and 11 passed as input limits below. The base call uses
        /// literals instead, so editing one does not change the other.
        /// </summary>
        public const double managerID = 1;
        public const double containerCount = 11;

        /// <summary>
        /// Equal to the lower limit of 1, which FormatSolution maps to 0.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1);
        static readonly string[] legends = { "Trns", "Trans", "Transients" };
        readonly TeltanexStream channel;
        #endregion Data Members


        #region Constructors
        public MemoryProvider(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TeltanexStream activeNames) :
            base(
                defaultValue,
                inputLowerLimit: 1,
                inputUpperLimit: 11,
                minInputStep: double.NaN,
                minCoarseInputStep: double.NaN,
                forceIntegerValues: false)
        {
            this.channel = activeNames;

            SetFunctions(
                new KnobGenericAssignerFunction
                (
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    assignMask: Knob | Twin,
                    legends: legends,
                    function: this,
                    handleLinkedValues: false,
                    scaleType: ScaleType.Linear,
                    highValueOverride: double.NaN,
                    displayValueFactor: double.NaN,
                    interactiveChangeFactor: 1.0,
                    displayUnits: DisplayUnits.rtNone,
                    linkBehaviour: KnobGenericAssignerFunction.LinkBehaviour.RelativeLinkedUnit,
                    offsetRelativeMasterSlaveActive: false,
                    forceIntegerValues: false,
                    coarseMovementInputStep: 1.00
                ),

                new OffsetRealSnapshotStorageGenericStorage
                (
                    function: this,
                    storeLocation: channel.AutoSection
                ),

                new OffsetRelativeMasterSlaveGenericGrouping
                (
                    function: this
                )
            );
        }
        #endregion Constructors


        #region Properties

        /// <summary>
        /// Maps the 10-unit span above 1 onto 0–100. For example, 1 gives 0, 6 gives 100×5/10 = 50,
        /// and 11 gives 100. A value outside 1–11 would map outside 0–100.
        /// </summary>
        public double FormatSolution => 100.0*(CurrentRealValue.RealValue-1.0)/10.0;

        #endregion Properties


        #region Protected Methods

        protected override void UpdateHardware()
        {
            this.channel.GenerateConfig();
        }
        #endregion Protected Methods
    }
}
