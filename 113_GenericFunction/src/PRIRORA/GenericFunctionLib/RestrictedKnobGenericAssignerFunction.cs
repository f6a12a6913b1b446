using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PRIRORA.GenericFunctionLib {
    /// <summary>
    /// A knob real GenericAssignerFunction that is restricted, at the option of the assignment,
    /// within the resolution of the function/hardware implementation and the clipping of the
    /// accelerations above and below limits.
    /// </summary>
    public class RestrictedKnobGenericAssignerFunction : KnobGenericAssignerFunction {
        /// <summary>
        /// The generic function cast to RestrictedIntRealGenericFunction, or null if it is not one.
        /// </summary>
        private readonly RestrictedIntRealGenericFunction wrapperAndwrapperSet;
        /// <summary>
        /// Simple knob interface for control of the most common control/hardware signal scale/type and legends pairing
        /// including choice of power factor acceleration above and below implementation limits, and the option
        /// to define the unit of the control as appropriate to the control/hardware combination.
        /// </summary>
        /// <param name="functionId">
        /// Function identification required for function prepare data assignment.
        /// <seealso cref="FunctionId"/>
        /// </param>
        /// <param name="displayAs"><seealso cref="DisplayAs"/></param>
        /// <param name="legends">Positioned string[] of legends.</param>
        /// <param name="genFunc">The function that converts from the control signal to its implementation/hardware "range".</param>
        /// <param name="inverted">Invert the control for direction.</param>
        /// <param name="scale"><seealso cref="ScaleType"/></param>
        /// <param name="accelerateBelow">
        /// Power factor acceleration below limit (double.NaN for "default" acceleration).
        /// </param>
        /// <param name="accelerateAbove">
        /// Power factor acceleration above limit (double.NaN for "default" acceleration).
        /// </param>
        /// <param name="displayUnits"><seealso cref="DisplayUnits"/></param>
        /// <param name="travelMultiplier">Multiplier to allow more travel than the default.</param>
        public RestrictedKnobGenericAssignerFunction(
            FunctionId functionId,
            DisplayAs displayAs
            , string[] legends
            , RealGenericFunction genFunc
            , bool inverted = false
            , ScaleType scale = ScaleType.Linear
            , double accelerateBelow = double.NaN
            , double accelerateAbove = double.NaN
            , double travelMultiplier = 1.0
            , PRIRORA.NetworkTypes.DisplayUnits displayUnits = PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsAuto
        ) : base(
            functionId
            , displayAs
            , legends
            , genFunc
            , inverted
            , scale
            , accelerateBelow
            , accelerateAbove
            , travelMultiplier
            , displayUnits
            , LinkBehaviour.Auto
        ) {
            // Keeps the cast result so valid values can be copied each time prepare data is
            // collated; null when genFunc is another RealGenericFunction type, in which case the
            // knob behaves as a plain knob.
            wrapperAndwrapperSet = genFunc as RestrictedIntRealGenericFunction;
        }

        /// <summary>
        /// Simple knob interface for control of the most common control/hardware signal scale/type and legends pairing
        /// including choice of power factor acceleration above and below implementation limits, and the option
        /// to define the unit of the control as appropriate to the control/hardware combination.
        /// </summary>
        /// <param name="name">Required for function prepare data assignment.</param>
        /// <param name="regularity">
        /// Part of the function identification required for function prepare data assignment.
        /// <seealso cref="FunctionId"/>
        /// </param>
        /// <param name="displayAs"><seealso cref="DisplayAs"/></param>
        /// <param name="legends">Positioned string[] of legends.</param>
        /// <param name="genFunc">The function that converts from the control signal to its implementation/hardware "range".</param>
        /// <param name="inverted">Invert the control for direction.</param>
        /// <param name="scale"><seealso cref="ScaleType"/></param>
        /// <param name="accelerateBelow">
        /// Power factor acceleration below limit (double.NaN for "default" acceleration).
        /// </param>
        /// <param name="accelerateAbove">
        /// Power factor acceleration above limit (double.NaN for "default" acceleration).
        /// </param>
        /// <param name="displayUnits"><seealso cref="DisplayUnits"/></param>
        /// <param name="travelMultiplier">Multiplier to allow more travel than the default.</param>
        public RestrictedKnobGenericAssignerFunction(
            string name
            , AssignerRegularity regularity
            , int regular
            , int index
            , PRIRORA.NetworkTypes.DisplayAs displayAs
            , string[] legends
            , RealGenericFunction genFunc
            , bool inverted = false
            , ScaleType scale = ScaleType.Linear
            , double accelerateBelow = double.NaN
            , double accelerateAbove = double.NaN
            , double travelMultiplier = 1.0
            , DisplayUnits displayUnits = DisplayUnits.DisplayUnitsAuto
        )
            : this(
                new FunctionId(name, regularity, regular, index),
                displayAs,
                legends,
                genFunc,
                inverted,
                scale,
                accelerateBelow,
                accelerateAbove,
                travelMultiplier,
                displayUnits) {
        }

        /// <summary>
        /// Makes sure the prepare data is a RestrictedRealPrepareEventArgs and, if the knob function is
        /// a RestrictedIntRealGenericFunction, copies its valid values into it.
        /// </summary>
        protected override void CollatePrepareData() {
            // Prepare data may already be set by the base or an earlier pass; it is reused only if
            // it is already the restricted type, otherwise it is replaced so valid values have
            // somewhere to go.
            var prep = PrepareData as RestrictedRealPrepareEventArgs;
            if (prep == null) {
                prep = new RestrictedRealPrepareEventArgs();
                PrepareData = prep;
            }
            // The set is handed over by reference, not copied, so a later SetValidValues shows up
            // here only after PrepareAgain runs this method again. A null ValidValues is passed on
            // as null.
            if (wrapperAndwrapperSet != null)
                prep.ValidValues = wrapperAndwrapperSet.ValidValues;

            // Runs after the restricted args are in place so the base fills the same object
            // instead of replacing it.
            base.CollatePrepareData();
        }
    }
}
