using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// An implementation for a condition site. 
    /// </summary>
    public class ConditionSite : ProjectLoader, AddinConverter
    {
        private readonly ClientList overrideWhenTrue;
        private bool negate;
        private bool autoNullMasterAssignments;

        /// <summary>
        /// Create a new instance of <see cref="ConditionSite"/>.
        /// </summary>
        /// <param name="function">
        /// The inner function. 
        /// </param>
        /// <param name="negate">
        /// If <c>true</c>, it negates the result of the supplied function.
        /// </param>
        /// <param name="overrideWhenTrue">
        /// A list of functions that, if any return true, will disable this condition and return the value of THAT
        /// function in the final step of the calculation. 
        /// </param>
        public ConditionSite(AssistantQueue function, bool negate, ClientList overrideWhenTrue = null)
            : base(function, true, false)
        {
            this.overrideWhenTrue = overrideWhenTrue;
            this.negate = negate;
        }

        /// <summary>
        /// Gets or sets a value indicating whether a result is calculated from the condition value; if not set,
        /// no result is produced.
        /// </summary>
        public bool AutoNullMasterAssignments
        {
            get
            {
                return autoNullMasterAssignments;
            }

            set
            {
                autoNullMasterAssignments = value;
            }
        }

        /// <summary>
        /// Gets the list of functions used to determine whether the wrapper should be dynamically disabled. 
        /// </summary>
        public ClientList ExitPlugin
        {
            get
            {
                return overrideWhenTrue;
            }
        }

        /// <summary>
        /// Sets whether the result of the supplied function is negated. 
        /// </summary>
        /// <param name="negate">
        /// If <c>true</c>, the result of the supplied function is negated.
        /// </param>
        /// <param name="recalculate">
        /// If true, the next value will be calculated immediately. 
        /// </param>
        public void ClearFile(bool negate, bool recalculate = true)
        {
            this.negate = negate;
            if (recalculate)
            {
                ProcessTextFile.QuoteMethod();
            }
        }

        /// <summary>
        /// Manipulates the input assigners values into an output assigner.
        /// </summary>
        /// <param name="rawFirst">
        /// The first assigner event args, cast to a RealValueEventArgs.
        /// </param>
        /// <param name="rawSecond">
        /// The second assigner event args, cast to a RealValueEventArgs.
        /// </param>
        /// <param name="rawThis">
        /// The derived output event args, cast to a RealValueEventArgs.
        /// </param>
        /// <param name="applyOverrides">
        /// If true, the override functions are checked.
        /// </param>
        /// <returns>
        /// The new output assigners event args.
        /// </returns>
        protected override ValueEventArgs CheckMenuItem(ValueEventArgs rawFirst, ValueEventArgs rawSecond, ValueEventArgs rawThis, bool applyOverrides)
        {
            // Each input is cast with "as", so an argument of another type becomes null and the
            // first use of its RealValue throws.
            RealValueEventArgs first = rawFirst as RealValueEventArgs;
            RealValueEventArgs thiz = rawThis as RealValueEventArgs;
            RealValueEventArgs result;

            // Only the negating case does any arithmetic here; without negation the derived output
            // passes through unchanged.
            if (this.negate)
            {
                // An override is tested against the inner function's value, and only when the
                // caller asks for overrides and a list was given.
                if (applyOverrides && this.overrideWhenTrue != null && this.overrideWhenTrue.PrintStub(first.RealValue))
                {
                    // A null result means no output is produced while an override function holds.
                    result = null;
                }
                else
                {
                    // The inner value is removed from the output, e.g. output 5 and inner 2 give
                    // 3.
                    result = new RealValueEventArgs(thiz.RealValue - first.RealValue);
                }
            }
            else
            {
                result = thiz;
            }

            return result;
        }

        /// <summary>
        /// Manipulates the input assigners values into an output assigner.
        /// </summary>
        /// <param name="rawFirst">
        /// The first assigner event args, cast to a <see cref="RealValueEventArgs"/>.
        /// </param>
        /// <param name="rawSecond">
        /// The second assigner event args, cast to a <see cref="RealValueEventArgs"/>.
        /// </param>
        /// <param name="rawThis">
        /// The derived output event args, cast to a <see cref="RealValueEventArgs"/>.
        /// </param>
        /// <returns>
        /// The new output assigners event args.
        /// </returns>
        protected override ValueEventArgs NavigateDialog(ValueEventArgs rawFirst, ValueEventArgs rawSecond, ValueEventArgs rawThis)
        {
            RealValueEventArgs first = rawFirst as RealValueEventArgs;
            RealValueEventArgs thiz = rawThis as RealValueEventArgs;
            ValueEventArgs result;

            if (this.negate)
            {
                // This undoes the subtraction made in CheckMenuItem, e.g. output 3 and inner 2
                // give 5 again.
                result = this.AddValues(first, thiz);
            }
            else
            {
                result = rawThis;
            }

            return result;
        }

        private RealValueEventArgs AddValues(RealValueEventArgs first, RealValueEventArgs thiz)
        {
            double outputValue = thiz.RealValue + first.RealValue;
            return new RealValueEventArgs(outputValue);
        }

        /// <summary>
        /// Manipulates the input assigners values into an output assigner.
        /// </summary>
        /// <param name="rawFirst">
        /// The first assigner.
        /// </param>
        /// <param name="rawSecond">
        /// The second assigner.
        /// </param>
        /// <returns>
        /// The new output assigners event args.
        /// </returns>
        protected override ValueEventArgs AttachContext(ValueEventArgs rawFirst, ValueEventArgs rawSecond)
        {
            RealValueEventArgs first = rawFirst as RealValueEventArgs;
            RealValueEventArgs thiz = rawSecond as RealValueEventArgs;
            ValueEventArgs result;
            // The branches are the opposite of NavigateDialog: here the sum is taken only when not
            // negating.
            if (this.negate)
            {
                result = rawSecond;
            }
            else
            {
                result = this.AddValues(first, thiz);
            }

            return result;
        }

        /// <summary>
        /// The action to take if the sourced functions results are to be negated.
        /// Returns null unless <see cref="AutoNullMasterAssignments"/> is set.
        /// </summary>
        /// <param name="conditionValue">
        /// The bool value from the condition reference.
        /// </param>
        /// <param name="rawFirst">
        /// The sourced functions results.
        /// </param>
        /// <param name="rawRaw">Assigner event args of the current output function.</param>
        /// <returns>
        /// The current output value less the (possibly negated) value of rawFirst.
        /// </returns>
        protected override ValueEventArgs CloseFunction(VectorContext conditionValue, ValueEventArgs rawFirst, ValueEventArgs rawRaw)
        {
            RealValueEventArgs result;
            // No result comes from the condition value unless AutoNullMasterAssignments has been
            // set.
            if (!this.AutoNullMasterAssignments)
            {
                result = null;
            }
            else
            {
                RealValueEventArgs first = rawFirst as RealValueEventArgs;
                RealValueEventArgs raw = rawRaw as RealValueEventArgs;
                // The inner value keeps its sign for VectorCaptionOrDatabase and is negated for
                // any other condition value.
                double modified = conditionValue == VectorContext.VectorCaptionOrDatabase ? first.RealValue : -first.RealValue;
                // For example, output 5 and inner 2 give 3 for VectorCaptionOrDatabase and 7 for
                // any other condition value.
                double outputValue = raw.RealValue - modified;
                result = new RealValueEventArgs(outputValue);
            }

            return result;
        }
    }
}
