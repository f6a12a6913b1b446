/*
 * Defines a real-valued knob function with frequency legends, limited to 100–10000 on a
 * logarithmic scale with a default of 1000. The constructor stores the stream it is given. It then
 * passes three collaborators to SetFunctions: a knob assigner bound to this function, a
 * factor-based snapshot storage at the stream's AutoSection, and a factor-based relative
 * master/slave grouping. UpdateHardware forwards to the stream's FindContext.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.StandardLegends;

namespace AudioServer
{
    /// <summary>
    /// An assigner for Bell Frequency
    /// </summary>
    class AspectInvoker : RealGenericFunction
    {
        #region Data Members
        /// <summary>
        /// One object shared by every instance. 1000 is the geometric mean of the 100 and 10000
        /// limits, each a factor of 10 away, so it sits at the centre of a logarithmic scale.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1000.0);
        static readonly string[] legends = new string[] { "Freq", "Bell Freq", "Bell Frequency" };
        readonly TeltanexStream currentPath;
        #endregion Data Members


        #region Constructors

        public AspectInvoker(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, TeltanexStream activeNames) :
            base(
                defaultValue,
                inputLowerLimit: 100.0,
                inputUpperLimit: 10000.0,
                minInputStep: double.NaN,
                minCoarseInputStep: double.NaN,
                forceIntegerValues: false)
        {
            // This must run before SetFunctions, which reads currentPath.AutoSection. If the field
            // were still null, that access would throw a NullReferenceException.
            this.currentPath = activeNames;

            SetFunctions(
                new KnobGenericAssignerFunction
                (
                    nameToken,
                    reasonCount,
                    syncObjectLength,
                    activeKeywords,
                    assignMask: Un_01,
                    legends: legends,
                    function: this,
                    handleLinkedValues: false,
                    scaleType: ScaleType.Logarithmic,
                    highValueOverride: double.NaN,
                    displayValueFactor: double.NaN,
                    interactiveChangeFactor: 1.0,
                    displayUnits: DisplayUnits.DisplayUnitsUnknown,
                    linkBehaviour: KnobGenericAssignerFunction.LinkBehaviour.RelativeLinkedUnit,
                    offsetRelativeMasterSlaveActive: false,
                    forceIntegerValues: false,
                    coarseMovementInputStep: 1.00
                ),

                new FactorRealSnapshotStorageGenericStorage
                (
                    function: this,
                    storeLocation: currentPath.AutoSection
                ),

                new FactorRelativeMasterSlaveGenericGrouping
                (
                    function: this
                )
            );
        }
        #endregion Constructors


        #region Protected Methods

        /// <summary>
        /// The override's only action is calling FindContext on the stream given to the
        /// constructor.
        /// </summary>
        protected override void UpdateHardware()
        {
            currentPath.FindContext();
        }
        #endregion Protected Methods
    }
}
