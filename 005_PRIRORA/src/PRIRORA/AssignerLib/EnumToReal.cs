using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    ///     Provides an interface that converts from an enum space into a real space.
    /// </summary>
    /// <typeparam name="TEnum"></typeparam>
    /// <remarks>
    ///     The real space consists of values between 0 and <see cref="realValueRange" />. If 
    ///     the enum space is comprised of a single entry then <see cref="realValueRange" />
    ///     will be 1 and the single entry is returned for the entire range of the real space.
    ///     <para />
    ///     If the number of enums is smaller than <see cref="minNumSteps" />, then the last enum
    ///     is repeated until that number of steps is reached, so the real space is spread over
    ///     at least that many values.
    ///     The upshot of this is that in order to use this control the user of the enum
    ///     interface will need to know the mapping between the enum space and the real space.
    /// </remarks>
    public class EnumToReal<TEnum> where TEnum : struct, Enum
    {
        #region Constructor
        /// <summary>
        ///     Constructs a control and function pair to convert between a fixed range of enums and the requested range of
        ///     a real function.
        ///     The passed in enumerator range corresponds to an equal division of the given range.
        /// </summary>
        /// <param name="enumFunctionName"></param>
        /// <param name="enumFunctionRegularity"></param>
        /// <param name="enumFunctionRegular"></param>
        /// <param name="enumFunctionIndex"></param>
        /// <param name="realFunctionName"></param>
        /// <param name="minNumSteps">
        /// If enum function only returns one step, but the real function requests a
        /// range of possible values then we need a way to work out how many real steps
        /// we need.
        /// </param>
        public EnumToReal(string enumFunctionName, AssignerRegularity enumFunctionRegularity, int enumFunctionRegular, int enumFunctionIndex, string realFunctionName,
            int? minNumSteps = null) : this(new FunctionId(enumFunctionName, enumFunctionRegularity, enumFunctionRegular, enumFunctionIndex), realFunctionName, minNumSteps)
        {
            // nothing to do here
        }

        /// <summary>
        ///     Constructs a control and function pair to convert between a fixed range of enums and the requested range of a real function.
        ///     The passed in enumerator range corresponds to an equal division of the given range.
        /// </summary>
        /// <param name="enumFunctionId">PRIRORA Identifier for the Enum Function you wan tto convert.</param>
        /// <param name="realFunctionName">Name of the Real Function you to replace the EnumFunction with.</param>
        /// <param name="minNumSteps">If enum function only returns one step, but the real function requests a range of possible values then we need a way to work out how many real steps we need.</param>
        public EnumToReal(FunctionId enumFunctionId, string realFunctionName, int? minNumSteps = null)
        {
            // Stored before any prepare data arrives; with no value, the padding to a minimum step
            // count never applies.
            this.minNumSteps = minNumSteps;
            this.activeEnums = new List<TEnum>();

            // Run before the control and function exist, so the function reads a range of 1 rather
            // than 0 if it collates prepare data right away.
            this.UpdateRealValueRange();
            string enumControlName = realFunctionName + ".EnumToRealCtrl";

            this.assignerEnumControl = new EnumControl<TEnum>(enumControlName, enumFunctionId.Regularity, enumFunctionId.Regular, enumFunctionId.Index, this);
            this.assignerRealFunction = new EnumRealFunction<TEnum>(realFunctionName, enumFunctionId.Regularity, enumFunctionId.Regular, enumFunctionId.Index, this, defaultLegends);
            // The control is assigned last, once both halves exist, so any prepare or value
            // arriving through it finds them ready.
            Assigner.TheAssigner.AssignById(this.assignerEnumControl, enumFunctionId);
        }

        #endregion
        #region Private members
        /// <summary>
        /// Placeholder legend shown until the enum function supplies real entries.
        /// </summary>
        static readonly string[] defaultLegends = new string[] { "----" };

        /// <summary>The minimum number of steps the real space should be spread over.</summary>
        private readonly int? minNumSteps;

        /// <summary>For each integer in [0, realValueRange], this maps to an enum.</summary>
        /// <remarks>
        ///     Some enums don't map 1:1 with this so it's not just zero indexed.
        /// </remarks>
        private List<TEnum> activeEnums;

        private readonly EnumControl<TEnum> assignerEnumControl;
        private readonly EnumRealFunction<TEnum> assignerRealFunction;
        /// <summary>
        /// Last enum sent back to the enum function. Used to stop repeated sends of the same choice
        /// while real values keep arriving.
        /// </summary>
        private TEnum? lastEnumValueSentInError;

        /// <summary>
        /// Guards activeEnums and realValueRange, which prepare data replaces while value
        /// conversions read them.
        /// </summary>
        private readonly object syncObject = new object();

        #endregion

        #region Accessors/Mutators
        /// <summary>The function that can interface with the signal network's real control.</summary>
        public AssignerFunction RealAssignerFunction { get { return this.assignerRealFunction; } }
        #endregion
        /// <summary>A method to convert the enum into a real representation.</summary>
        /// <param name="value">Converts an enum value to a real value and passes that along.</param>
        private void EnumValueChanged(TEnum value)
        {
            // An enum that is not in the active list converts to 0, so displays still get a value.
            double? realToSend = ConvertEnumToReal(value);
            if (!realToSend.HasValue)
            {
                Tracing.Trace.TraceEvent(TraceEventType.Error, "EnumValueChanged: Failed to find real value for enum entry {0}", value);
                realToSend = 0;
            }
            this.assignerRealFunction.SetRealAndEnumValue(realToSend.Value, value);
            // The remembered value is cleared only when a different enum arrives; the same enum
            // coming back keeps suppression on, so oscillation does not retrigger sends.
            if (this.lastEnumValueSentInError.HasValue)
            {
                if (!this.lastEnumValueSentInError.Value.Equals(value))
                {
                    // Only clear if we're on to a new value - otherwise if 
                    // we keep oscillating we'll constantly retrigger.
                    this.lastEnumValueSentInError = null;
                }
            }
        }

        /// <summary>Converts a real value to an enum and passes it along if relevant.</summary>
        /// <param name="realValue">The real value to convert to an enum.</param>
        /// <param name="originatingSurfaceId"><see cref="AssignerArgs.SurfaceId"/></param>
        private void RealValueChanged(double realValue, short originatingSurfaceId)
        {
            // Out-of-range reals give null and are dropped without a trace message.
            TEnum? enumValue = this.ConvertRealToEnum(realValue);
            if (enumValue != null)
            {
                // A choice equal to the last one sent is not sent again. Example: 1.2 and 0.8 both
                // round to index 1, so only the first sends.
                if (!enumValue.Equals(this.lastEnumValueSentInError))
                {
                    this.assignerEnumControl.SetEnumValue(enumValue.Value, originatingSurfaceId);
                    
                    Tracing.Trace.TraceEvent(TraceEventType.Verbose, "Setting Enum {0} for real value {1}", enumValue, realValue);
                    this.lastEnumValueSentInError = enumValue;
                    return;
                }

                Tracing.Trace.TraceEvent(TraceEventType.Verbose, "Not sending Enum {0} for real value {1} as it's already been sent.", enumValue, realValue);
            }
        }

        /// <summary>
        ///     Update the set of enums that we support.
        /// </summary>
        /// <param name="prepareData"></param>
        private void PrepareReceived(PrepareEventArgs prepareData)
        {
            List<TEnum> prepareEnums;
            if (prepareData is EnumPrepareEventArgs<TEnum> enumPrepareData)
            {
                prepareEnums = enumPrepareData.ValidEnumEntries.ToList();

                // A single entry is never padded; it is handled as the one fixed choice. A null
                // minimum makes the comparison false, so nothing is padded.
                if (prepareEnums.Count > 1 && prepareEnums.Count < this.minNumSteps)
                {
                    TEnum newEnum = prepareEnums[prepareEnums.Count - 1];
                    // Example: entries A,B with minimum 4 become A,B,B,B, giving a range of 3;
                    // reals 1 to 3 all select B.
                    while (prepareEnums.Count < this.minNumSteps)
                    {
                        prepareEnums.Add(newEnum);
                    }
                }
            }
            else
            {
                // A plain invalid prepare is the expected way to clear the list, so only other
                // cases are logged as errors.
                if (prepareData.GetType() != typeof(PrepareEventArgs)
                    || prepareData.OutputValid != OutputValidity.OutputInvalid)
                {
                    Tracing.Trace.TraceEvent(TraceEventType.Error, "Received unsupported PrepareData {0}", prepareData);
                }
                // fallback - for now let's say there are no valid enums if we get something that we don't know what it is
                prepareEnums = new List<TEnum>();
            }

            // The list and its range are swapped together so a conversion never sees one without
            // the other.
            lock (this.syncObject)
            {
                // update the reverse mapping
                this.activeEnums = prepareEnums;
                this.UpdateRealValueRange();
            }

            // Passed on outside the lock; the function's collation takes the same lock to read the
            // range.
            this.assignerRealFunction.PassOnPrepareData(prepareData, prepareEnums.Count);
        }

        private void UpdateRealValueRange()
        {
            // Example: 5 enums give a range of 4, and 0, 1 or 2 enums all give 1.
            int enumCount = activeEnums.Count;
            // Must maintain a minimum value of 1 here so the real function always has a non-empty range.
            this.realValueRange = Math.Max(enumCount - 1, 1);
        }

        private TEnum? ConvertRealToEnum(double realValue)
        {
            TEnum? ret;
            // Reads the list and range under the lock so a prepare cannot swap them
            // mid-conversion.
            lock (this.syncObject)
            {
                //edge case: There's one enum and so we set the range of the function to zero, so return the one
                //enum that we know we're dealign with always
                if (this.activeEnums.Count == 1)
                {
                    //Return the only enum then
                    ret = this.activeEnums[0];
                }
                else
                {
                    //Normal case
                    // Calculate the lower point the enum is mapped to. Ideally we'd like to now the realValue is exactly on one of these values 
                    // but unlicky, we're dealing with floating points and so we'll round.
                    realValue = RangeLimitHelper.RangeLimit(realValue, 0, this.realValueRange);
                    // Rounds to the nearest step. Example: 2.5 becomes 2, because midpoints round
                    // to the even number.
                    int index = Convert.ToInt32(Math.Round(realValue));
                    // Also covers an empty list, where every real gives null.
                    if (index >= this.activeEnums.Count)
                    {
                        ret = null;
                    }
                    else
                    {
                        ret = this.activeEnums[index];
                    }
                }
            }

            return ret;
        }

        private double? ConvertEnumToReal(TEnum enumVal)
        {
            lock (this.syncObject)
            {
                // Padded duplicates share a value, so this finds the first copy and a repeated
                // last entry always maps to its first position.
                int newIndex = this.activeEnums.FindIndex(x => enumVal.Equals(x));
                if (newIndex == -1)
                {
                    // Couldn't find it
                    return null;
                }
                // Remap required value into the range [realValueMin, this.realValueRange]
                int divisor = Math.Max(this.activeEnums.Count - 1, 1);
                // Example: with 5 enums the range is 4, so index 3 maps to 3 / 4 * 4 = 3.0; with
                // one enum, index 0 maps to 0.
                double requiredIndexF = (double)newIndex / (double)divisor * (this.realValueRange - realValueMin) + realValueMin;
                return requiredIndexF ;
            }
        }

        /// <summary>The value that the enums will map onto at the lower limit of the range.</summary>
        private const double realValueMin = 0d;

        /// <summary>The value that the enums will map onto at the upper limit of the range.</summary>
        private double realValueRange;

        /// <summary>A control that receives a real value and outputs an enum.</summary>
        protected class EnumControl<TConEnum> : AssignerControl where TConEnum : struct, Enum
        {
            #region Constructor
            /// <summary>
            ///     Initializes the control, refer to a description of <see cref="AssignerControl"/> for argument details
            /// </summary>
            /// <param name="controlName"></param>
            /// <param name="controlRegularity"></param>
            /// <param name="controlRegular"></param>
            /// <param name="controlIndex"></param>
            /// <param name="adaptor"></param>
            public EnumControl(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, EnumToReal<TConEnum> adaptor)
                : base(controlName, controlRegularity, controlRegular, controlIndex)
            {
                this.newSynthGeneratorAdaptor = adaptor;
            }

            #endregion

            #region Overrides
            /// <summary>Accept the enum value and pass it on to the real function using the EnumValueChanged method.</summary>
            /// <param name="e">The value event args that gets passed around the signal network</param>
            public override void Display(ValueEventArgs e)
            {
                // Only enum values of this exact type are converted; anything else is logged and
                // dropped.
                if (e is EnumValueEventArgs<TConEnum> evea)
                {
                    this.newSynthGeneratorAdaptor.EnumValueChanged(evea.EnumValue);
                }
                else
                {
                    Tracing.Trace.TraceEvent(TraceEventType.Error, 0, "EnumToReal.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof(EnumValueEventArgs<TConEnum>));
                }
            }

            /// <summary>
            ///     Prepare is received when the enum function sends a list
            ///     of <seealso cref="TConEnum"/> as <see cref="EnumPrepareEventArgs{EnumValue}"/>.
            /// </summary>
            /// <param name="e"></param>
            public override void Prepare(PrepareEventArgs e)
            {
                // Lets the enum function's list of valid entries redefine the mapping.
                this.newSynthGeneratorAdaptor.PrepareReceived(e);
            }
            #endregion
            public void SetEnumValue(TConEnum newValue, short originatingSurfaceId)
            {
                // Carries the originating surface id so the enum side can tell where the change
                // came from.
                this.Send(new EnumValueEventArgs<TConEnum>(newValue, originatingSurfaceId));
            }
            public void ForwardUnhandledEventArgs(ValueEventArgs e)
            {
                this.Send(e);
            }

            #region private vars.
            private readonly EnumToReal<TConEnum> newSynthGeneratorAdaptor;
            #endregion //private vars
        }

        /// <summary>
        /// Functional component of this class which converts real values to Enum values when running
        /// </summary>
        /// <typeparam name="TFuncEnum"></typeparam>
        protected class EnumRealFunction<TFuncEnum> : AssignerFunction where TFuncEnum : struct, Enum
        {
            #region Constructor
            /// <summary>
            ///     Initializes an Enum Real Function
            /// </summary>
            /// <param name="functionToCreateName"></param>
            /// <param name="functionToCreateRegularity"></param>
            /// <param name="functionToCreateRegular"></param>
            /// <param name="functionToCreateIndex"></param>
            /// <param name="adaptor"></param>
            /// <param name="initialLegends"></param>
            public EnumRealFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, EnumToReal<TFuncEnum> adaptor, string[] initialLegends)
                : base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.DisplayAsRealUsingCustomString)
            {
                this.newSynthGeneratorAdaptor = adaptor;
                this.AddLegends(initialLegends);
            }

            #endregion
            #region Overrides
            /// <summary>React to the real value coming in.</summary>
            /// <param name="e">The <see cref="ValueEventArgs" /> containing the control value.</param>
            protected internal override void Input(ValueEventArgs e)
            {
                // Real values are converted and sent on; reset and touch events go straight
                // through to the enum function.
                if (e is RealValueEventArgs rvea)
                {
                    short originatingSurfaceId = rvea.SurfaceId;

                    this.newSynthGeneratorAdaptor.RealValueChanged(rvea.RealValue, originatingSurfaceId);
                    return;
                }
                //For stuff other than RealValueEventArgs we need to pass through to maintain
                //the interface (non SE control surfaces sending back state)
                if (e is ResetValueEventArgs || e is TouchValueEventArgs)
                {
                    this.newSynthGeneratorAdaptor.assignerEnumControl.ForwardUnhandledEventArgs(e);
                    return;
                }

                Tracing.Trace.TraceEvent(TraceEventType.Error, 0, "EnumToReal.Function.Input() called, but value isn't an expected type: {0}", e);
            }
            #endregion
            #region Public members
            public void SetRealAndEnumValue(double realValue, TFuncEnum enumValue)
            {
                // Non-enum value types or missing descriptions show as empty text alongside the
                // number.
                this.SendToDisplays(new CustomStringRealValueEventArgs(realValue, (enumValue as Enum)?.ToDescription() ?? string.Empty));
            }
            #endregion
            #region Helpers
            public void PassOnPrepareData(PrepareEventArgs enumFunctionPrepareArgs, int numEnumValues)
            {
                // With an empty list both sides are marked invalid, whatever the incoming prepare
                // data says.
                bool newInputValid = enumFunctionPrepareArgs.InputValid == InputValidity.InputValid && numEnumValues > 0;
                bool newOutputValid = enumFunctionPrepareArgs.OutputValid == OutputValidity.OutputValid && numEnumValues > 0;
                this.SetInputValidity(newInputValid ? InputValidity.InputValid : InputValidity.InputInvalid, false);
                this.SetOutputValidity(newOutputValid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, false);

                HelperFunctions.PassOnPrepareData(enumFunctionPrepareArgs, this);
            }

            protected override void CollatePrepareData()
            {
                // Reuses the existing real prepare data where present, else replaces it, so the
                // range below is always set on a real type.
                if (!(this.PrepareData is RealPrepareEventArgs rpea))
                {
                    rpea = new RealPrepareEventArgs();
                    this.PrepareData = rpea;
                }

                lock (this.newSynthGeneratorAdaptor.syncObject)
                {
                    // Travel and scale both span 0 to realValueRange, so a real value matches an
                    // enum index directly.
                    rpea.TravelMin = rpea.ScaledMin = 0;
                    rpea.TravelMax = rpea.ScaledMax = this.newSynthGeneratorAdaptor.realValueRange;
                }

                // Range is filled in before the base collation runs so it passes on the current
                // values.
                base.CollatePrepareData();
            }
            #endregion
            #region Private Vars
            /// <summary>Connection back to the topologically visible class.</summary>
            private readonly EnumToReal<TFuncEnum> newSynthGeneratorAdaptor;
            #endregion //Private Vars
        }
    }
}
