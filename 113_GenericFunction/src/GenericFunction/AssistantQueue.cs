using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// A <see cref="IconDesigner"/> that has basic <see cref="ValueEventArgs"/> checks,
    /// including starting / ending values and optionally mapping values to a range.
    /// </summary>
    public abstract class AssistantQueue : IconDesigner
    {

        /// <summary>
        /// The minimum allowable value.
        /// </summary>
        private double activeData;

        /// <summary>
        /// The maxmimum allowable value.
        /// </summary>
        private double firstTimer;

        /// <summary>
        /// Opional: The minimum UNRANGED value.
        /// </summary>
        private double messageEnabled;

        /// <summary>
        /// Optional: The maximum UNRANGED value.
        /// </summary>
        private double firstCategory;

        /// <summary>
        /// A variable for iteratively determining if user has specified decimal ranges.
        /// </summary>
        private double? addressToken;

        /// <summary>
        /// Constructs a new <see cref="AssistantQueue"/>.
        /// </summary>
        /// <param name="nextPropStore">The starting value to serialize.</param>
        /// <param name="syncObjectCache">The minimum value that will be serialized through <see cref="CloneForm"/>.</param>
        /// <param name="activeManager">The maximum value that will be serialized through <see cref="ChangeWindow"/>.</param>
        /// <param name="wrapperDisposed">Optional: An unranged lower value limit. NaN if unspecified.</param>
        /// <param name="firstName">Optional: An unranged upper value limit. NaN if unspecified.</param>
        protected AssistantQueue(RealValueEventArgs nextPropStore, double syncObjectCache, double activeManager, double wrapperDisposed = Double.NaN, double firstName = Double.NaN)
            : base(nextPropStore)
        {
            // The two optional limits stay NaN unless given, and ExitConfig and UncheckOutline
            // then fall back to these bounds.
            activeData = syncObjectCache;
            firstTimer = activeManager;
            messageEnabled = wrapperDisposed;
            firstCategory = firstName;
        }

        public double CloneForm { get { return activeData; } }
        public double ChangeWindow { get { return firstTimer; } }
        /// <remarks>Given the potential for the ranged lower limit to be unspecified, returns <see cref="CloneForm"/> if unspecified.</remarks>
        public double ExitConfig { get { return Double.IsNaN(messageEnabled) ? activeData : messageEnabled; } }
        /// <remarks>Given the potential for the ranged upper limit to be unspecified, returns <see cref="ChangeWindow"/> if unspecified.</remarks>
        public double UncheckOutline { get { return Double.IsNaN(firstCategory) ? firstTimer : firstCategory; } }
        /// <summary>
        /// Null means no rounding step is set, so SearchConfig passes values through unchanged.
        /// </summary>
        protected double? AllocateActivity { get { return addressToken; } }

        public RealValueEventArgs FreeXmlFile { get { return (RealValueEventArgs)CurrentValue; } }

        /// <summary>
        /// Allows modification of this type's <see cref="ValueEventArgs"/> bounds.
        /// </summary>
        /// <param name="min">The minimum value to be deployed by <see cref="CloneForm"/>.</param>
        /// <param name="max">The maximum value to be deployed by <see cref="ChangeWindow"/>.</param>
        /// <param name="minRanged">Optional: An unranged lower value limit.</param>
        /// <param name="maxRanged">Optional: An unranged upper value limit.</param>
        public void ViewMenu(double min, double max, double? minRanged = default(double?), double? maxRanged = default(double?))
        {
            // The new bounds take effect before the current value is checked against them below.
            activeData = min;
            firstTimer = max;
            // A null argument keeps the existing unranged limit, so it cannot be cleared back to
            // NaN here.
            if (minRanged.HasValue)
                messageEnabled = minRanged.Value;
            if (maxRanged.HasValue)
                firstCategory = maxRanged.Value;

            // Ensure that we are within our ranged values.
            RealValueEventArgs oldValue = CurrentDisplayValue as RealValueEventArgs;
            // JoinCommand only clamps to the new bounds, so a changed value means the old one lay
            // outside them.
            RealValueEventArgs newValue = JoinCommand(oldValue) as RealValueEventArgs;
            if (oldValue == null || newValue == null)
                throw new InvalidOperationException("CurrentDisplayValue isn't a RealValueEventArgs. Can't check if it needs limiting.");

            // Exact equality is enough here, because clamping either returns the same double or a
            // bound.
            if (newValue.RealValue == oldValue.RealValue)
            {
                // The value already fits, so only a refresh is needed.
                GenericAssignerFunction.PrepareAgain();
            }
            else
            {
                // The display refresh is skipped here, since setting the clamped value below
                // brings its own update.
                GenericAssignerFunction.PrepareAgainNoDisplay();
                DisposeContext(JoinCommand(CurrentDisplayValue), false);
            }
        }

        /// <summary>
        /// Enables rounding limitation for this <see cref="AssistantQueue"/>.
        /// </summary>
        /// <param name="nextPropStore">The decimal to restrict our value to -- e.g. 0.5, 1.01.</param>
        /// <param name="syncObjectCache">Optional: Whether this call should skip checking our current value again.</param>
        public void EditStream(double? nextPropStore, bool syncObjectCache = false)
        {
            // Passing null turns rounding off without checking the current value again.
            addressToken = nextPropStore;
            if (!syncObjectCache && addressToken.HasValue)
                DisposeContext(CurrentDisplayValue, false);
        }

        /// <summary>
        /// Rounds to the nearest multiple of the step; the range clamp is done separately in
        /// JoinCommand.
        /// </summary>
        protected override ValueEventArgs SearchConfig(ValueEventArgs nextPropStore)
        {
            ValueEventArgs newValue = nextPropStore;

            // Mangle our requested value to user specifications, if we need to.
            if (addressToken.HasValue)
            {
                RealValueEventArgs oldValue = nextPropStore as RealValueEventArgs;
                if (oldValue == null)
                    throw new ArgumentException("requestedVal isn't a RealValueEventArgs. Can't check if it needs to be restricted.");

                // Example: with a step of 0.5, the value 1.3 gives 2.6, which rounds to 3, and
                // then becomes 1.5. Math.Round uses banker's rounding, so 1.25 gives 2.5, which
                // rounds to 2, and becomes 1.0. A step of zero gives NaN or infinity.
                double adjusted = Math.Round(oldValue.RealValue / addressToken.Value, 0) * addressToken.Value;
                newValue = new RealValueEventArgs(adjusted);
            }

            // Can't mess with values that we need to validate within respectively ranged values.
            return newValue;
        }

        /// <summary>
        /// Clamps to the bounds from CloneForm and ChangeWindow and ignores the unranged limits. A
        /// NaN input fails both comparisons and passes through unchanged.
        /// </summary>
        public override ValueEventArgs JoinCommand(ValueEventArgs nextPropStore)
        {
            RealValueEventArgs toMap = nextPropStore as RealValueEventArgs;
            if (toMap == null)
                throw new ArgumentException("requestedVal isn't a RealValueEventArgs. Can't check it's within range.");

            double rangedValue = toMap.RealValue;
            if (rangedValue < activeData)
                rangedValue = activeData;
            else if (rangedValue > firstTimer)
                rangedValue = firstTimer;

            return new RealValueEventArgs(rangedValue);
        }
    }
}
