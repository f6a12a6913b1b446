/*
 * Defines a real-valued knob function with Q legends, limited to 0.1–10 on a linear scale with a
 * default of 1.0. The constructor keeps the stream, then SetFunctions receives three objects: a
 * knob assigner with the Knob | Twin display mask, an offset-based snapshot storage at the
 * stream's AutoSection, and an offset-based relative master/slave grouping. UpdateHardware
 * forwards to the stream's SaveXmlFile.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.StandardLegends;
using static PRIRORA.AssignerLib.Helpers.DisplayMask;

namespace AudioServer
{
    /// <summary>
    /// An assigner for Bell Q
    /// </summary>
    class DialogOptions : RealGenericFunction
    {
        #region Data Members
        /// <summary>
        /// Shared across instances. On the linear 0.1–10 scale, 1.0 sits about 9% up the range
        /// ((1.0−0.1)/9.9), even though it is the geometric mean of the limits.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1.0);
        static readonly string[] legends = new string[] { "Q", "Bell Q" };
        readonly TeltanexStream currentPath;
        #endregion Data Members


        #region Constructors

        public DialogOptions(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TeltanexStream activeNames) :
            base(
                defaultValue,
                inputLowerLimit: 0.1,
                inputUpperLimit: 10.0,
                minInputStep: double.NaN,
                minCoarseInputStep: double.NaN,
                forceIntegerValues: false)
        {
            // Has to come before SetFunctions, whose storage argument dereferences currentPath.
            this.currentPath = activeNames;

            // All three objects receive this instance as their function, so the assigner, the
            // snapshot storage and the grouping all work on the same value.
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
                    storeLocation: currentPath.AutoSection
                ),

                new OffsetRelativeMasterSlaveGenericGrouping
                (
                    function: this
                )
            );
        }
        #endregion Constructors


        #region Protected Methods

        protected override void UpdateHardware()
        {
            currentPath.SaveXmlFile();
        }
        #endregion Protected Methods
    }
}
