using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Base class providing functionality of a RealGenericFunction
    /// </summary>
    /// <seealso
    ///     cref="PRIRORA.GenericFunctionLib.GenericFunction" />
    public abstract class RealGenericFunction : GenericFunction
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="initValue">
        ///     Initialization value.
        /// </param>
        /// <param name="groupedMin">
        ///     Minimum limit for a groupd slaved or master.
        /// </param>
        /// <param name="groupedMax">
        ///     Maximum limit for a groupd slaved or master.
        /// </param>
        /// <param name="minScaledValue">
        ///     (Optional) Minimum value for completing scaling.
        /// </param>
        /// <param name="maxScaledValue">
        ///     (Optional) Maximum value for completing scaling.
        /// </param>
        /// <param name="excludeFromLinking">
        ///     (Optional) True to exclude from linking.
        /// </param>
        protected RealGenericFunction(RealValueEventArgs initValue, double groupedMin, double groupedMax, double minScaledValue = double.NaN, double maxScaledValue = double.NaN, bool excludeFromLinking = false)
            : base(initValue, excludeFromLinking)
        {
            // The initial value must lie inside the grouped range. The assertion only reports
            // this; the value is not clamped.
            PriroraAssert.Assert(initValue.RealValue >= groupedMin, "RealGenericFunction: initValue < Min");
            PriroraAssert.Assert(initValue.RealValue <= groupedMax, "RealGenericFunction: initValue > Max");

            this.groupedMin = groupedMin;
            this.groupedMax = groupedMax;
            this.minScaledValue = minScaledValue;
            this.maxScaledValue = maxScaledValue;
        }

        /// <summary>
        ///     Gets the grouped minimum value.
        /// </summary>
        /// <returns>
        ///     The grouped minimum value.
        /// </returns>
        public double GroupedMin => groupedMin;

        /// <summary>
        ///     Gets the grouped maximum value.
        /// </summary>
        /// <returns>
        ///     The grouped maximum value.
        /// </returns>
        public double GroupedMax => groupedMax;

        /// <summary>
        ///     Gets the minimum scaled value if set, or the grouped minimum.
        /// </summary>
        /// <returns>
        ///     The minimum scaled value.
        /// </returns>
        public double MinScaledValue => double.IsNaN(minScaledValue) ? groupedMin : minScaledValue;

        /// <summary>
        ///     Gets the maximum scaled value if set or the grouped maximum.
        /// </summary>
        /// <returns>
        ///     The maximum scaled value.
        /// </returns>
        public double MaxScaledValue => double.IsNaN(maxScaledValue) ? groupedMax : maxScaledValue;

        /// <summary>
        ///     Sets the grouping range and the scaling range if given.
        /// </summary>
        /// <param name="min">
        ///     The grouping minimum.
        /// </param>
        /// <param name="max">
        ///     The grouping maximum.
        /// </param>
        /// <param name="minScaledValue">
        ///     (Optional) Minimum value for completing scaling.
        /// </param>
        /// <param name="maxScaledValue">
        ///     (Optional) Maximum value for completing scaling.
        /// </param>
        public void SetGroupedMinMax(double min, double max, double? minScaledValue = null, double? maxScaledValue = null)
        {
            // The new range takes effect before the current value is checked against it. The
            // scaled limits change only when a value is supplied.
            groupedMin = min;
            groupedMax = max;
            if (minScaledValue != null)
            {
                this.minScaledValue = minScaledValue.Value;
            }
            if (maxScaledValue != null)
            {
                this.maxScaledValue = maxScaledValue.Value;
            }

            RealValueEventArgs currentDisplayValue = CurrentDisplayValue as RealValueEventArgs;
            RealValueEventArgs limitedValue = LimitOutputValue(currentDisplayValue) as RealValueEventArgs;
            if (currentDisplayValue == null || limitedValue == null)
            {
                throw new InvalidOperationException("CurrentDisplayValue isn't a RealValueEventArgs. "
                                                  + "Can't check if it needs limiting.");
            }
            // If the value is already inside the new range, only a re-prepare is needed. Otherwise
            // the value is clamped and set, and the display refresh is skipped before the set.
            if (limitedValue.RealValue == currentDisplayValue.RealValue)
            {
                GenericAssignerFunction.PrepareAgain();
            }
            else
            {
                GenericAssignerFunction.PrepareAgainNoDisplay();
                SetValue(LimitOutputValue(CurrentDisplayValue));
            }
        }

        /// <summary>
        ///     Sets the quantisation size.
        /// </summary>
        /// <param name="quantisationSize">
        ///     Size of the quantisation.
        /// </param>
        /// <param name="noUpdate">
        ///     (Optional) True to prevent updating.
        /// </param>
        public void SetQuantisationSize(double? quantisationSize, bool noUpdate = false)
        {
            // A null size turns quantisation off. Turning it off never reapplies the current
            // value, even when noUpdate is false.
            this.quantisationSize = quantisationSize;

            if (!noUpdate)
            {
                if (this.quantisationSize != null)
                {
                    ReapplyCurrentValue();
                }
            }
        }

        #region Value handling

        /// <summary>
        ///     Gets the size of the quantisation.
        /// </summary>
        /// <returns>
        ///     The size of the quantisation.
        /// </returns>
        protected double? QuantisationSize => quantisationSize;

        /// <summary>
        ///     Gets the current real value.
        /// </summary>
        /// <returns>
        ///     The current real value.
        /// </returns>
        public RealValueEventArgs CurrentRealValue => (RealValueEventArgs)CurrentValue;

        /// <summary>
        ///     Of the input value that is used to restrict, removing any NaN, and round the value to nearest quanta, if the
        ///     quantization size is valid, and returns new value, otherwise return the input value.
        /// </summary>
        /// <param name="requestedVal">
        ///     The value to check.
        /// </param>
        /// <returns>
        ///     The value rounded to nearest quantasiation size.
        /// </returns>
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            var reqVal = requestedVal as RealValueEventArgs;
            if (reqVal == null)
            {
                throw new ArgumentException("requestedVal isn't a RealValueEventArgs. Can't check "
                                          + "if it needs to be restricted.");
            }

            // NaN is replaced by the grouped minimum and then asserted on, so a bad input still
            // yields a usable value.
            if (double.IsNaN(reqVal.RealValue))
            {
                reqVal = new RealValueEventArgs(groupedMin);
                PriroraAssert.Assert(false, "RealGenericFunction.RestrictValue received NaN for " + GenericAssignerFunction.Id);
            }

            // Rounds to the nearest multiple of the quantisation size, with halves going to the
            // even multiple. For example, 7.3 with size 2 gives 8, and 5 with size 2 gives 4.
            RealValueEventArgs retVal = quantisationSize.HasValue
                ? new RealValueEventArgs(Math.Round(reqVal.RealValue / quantisationSize.Value, 0) * quantisationSize.Value)
                : reqVal;

            return retVal;
        }

        public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            RealValueEventArgs scalarValue = requestedVal as RealValueEventArgs;
            if (scalarValue == null)
            {
                throw new ArgumentException("requestedVal isn't a RealValueEventArgs. Can't check "
                                          + "it's within range.");
            }

            // Clamps the value to the grouped range. For example, with 0..10, an input of -3 gives
            // 0 and 12 gives 10. This clamp does not quantise.
            double retValue = scalarValue.RealValue;
            if (retValue < groupedMin)
            {
                retValue = groupedMin;
            }
            else if (retValue > groupedMax)
            {
                retValue = groupedMax;
            }

            RealValueEventArgs returnValue = new RealValueEventArgs(retValue);
            return returnValue;
        }

        #endregion

        #region Fields

        private double groupedMin;
        private double groupedMax;

        private double minScaledValue;

        private double maxScaledValue;

        // We can't use 0.0 as the default because it might be a valid value
        private double? quantisationSize;

        #endregion
    }
}
