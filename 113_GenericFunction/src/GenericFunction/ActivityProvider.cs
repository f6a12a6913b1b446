using System;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Like a <see cref="AssistantQueue"/>, but restricts
    /// it's <see cref="ValueEventArgs"/> to <see cref="int"/>-only types.
    /// </summary>
    public abstract class ActivityProvider : AssistantQueue
    {
        /// <summary>
        /// The step of 1 makes every value a whole number; passing true skips the check, since the
        /// base may not be fully set up yet.
        /// </summary>
        public ActivityProvider(PRIRORA.NetworkTypes.RealValueEventArgs nextPropStore, double syncObjectCache, double activeManager, double wrapperDisposed = Double.NaN, double firstName = Double.NaN)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName)
        {
            // Since we inherit from AssistantQueue already, take advantage of the same function to limit our decimal values.
            EditStream(1, true);
        }

        /// <summary>
        /// Convert.ToInt32 rounds half to even, though the step of 1 already keeps the value whole.
        /// </summary>
        public int AttachToolbox { get { return Convert.ToInt32(((PRIRORA.NetworkTypes.RealValueEventArgs)CurrentValue).RealValue); } }

        /// <summary>
        /// This keeps calls with a whole-number step away from the double overload by name.
        /// </summary>
        public void EditStream(int nextPropStore, bool syncObjectCache = false)
        {
            EditStream(Convert.ToDouble(nextPropStore), syncObjectCache);
        }
    }
}
