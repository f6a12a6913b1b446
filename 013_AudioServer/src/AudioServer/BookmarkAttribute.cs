/*
 * Defines a real-valued knob function using the DynAttackLegends set from StandardLegends, limited
 * to 0.05–40 on a linear scale with a default of 5.0 and a display value factor of 10.
 * Construction stores the stream and gives SetFunctions three objects: a knob assigner shown with
 * the DebugKnob mask, an offset-based snapshot storage at the stream's AutoSection, and an
 * offset-based relative master/slave grouping. UpdateHardware forwards to the stream's
 * DeleteGroup.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.TalbeVik;
using PRIRORA.Diagnostics;
using static PRIRORA.DisplayUtils.StandardLegends;

namespace AudioServer
{
    /// <summary>
    /// An assigner for dynamics attack
    /// </summary>
    class BookmarkAttribute : RealGenericFunction
    {
        #region Data Members
        /// <summary>
        /// One instance shared by all objects of this class. 5.0 lies inside the 0.05–40 limits,
        /// about 12% of the way along the linear span ((5−0.05)/39.95).
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(5.0);
        readonly TeltanexStream channel;
        #endregion Data Members


        #region Constructors

        public BookmarkAttribute(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TeltanexStream activeNames) :
            base(
                defaultValue,
                inputLowerLimit: 0.05,
                inputUpperLimit: 40,
                minInputStep: double.NaN,
                minCoarseInputStep: double.NaN,

                forceIntegerValues: false)
        {
            // Assigned first because the storage argument below reads channel.AutoSection through
            // this field.
            this.channel = activeNames;

            SetFunctions(
                new KnobGenericAssignerFunction
                (
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    assignMask: DisplayAs.DebugKnob,
                    legends: DynAttackLegends,
                    function: this,
                    handleLinkedValues: false,
                    scaleType: ScaleType.Linear,
                    highValueOverride: double.NaN,
                    displayValueFactor: 10.0,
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


        #region Protected Methods

        protected override void UpdateHardware()
        {
            // Each call of this override does nothing but call DeleteGroup on the stream.
            this.channel.DeleteGroup();
        }
        #endregion Protected Methods
    }
}
