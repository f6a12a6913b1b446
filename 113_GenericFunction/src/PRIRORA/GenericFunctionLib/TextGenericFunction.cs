/*
 * A text-valued function whose restriction step, when built with emptyStringResetsToInitName, maps
 * a null or empty text back to the initial value; otherwise values pass through unchanged.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class TextGenericFunction : GenericFunction
    {
        private readonly bool emptyStringResetsToInitName;

        protected TextGenericFunction(TextValueEventArgs initValue, bool emptyStringResetsToInitName = false)
            : base(initValue, false)
        {
            this.emptyStringResetsToInitName = emptyStringResetsToInitName;
        }

        public TextValueEventArgs CurrentTextValue => (TextValueEventArgs)CurrentValue;

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            if (emptyStringResetsToInitName)
            {
                var textValue = requestedVal as TextValueEventArgs;
                // A request that is not a TextValueEventArgs skips the reset and is returned as
                // is.
                if (textValue != null && string.IsNullOrEmpty(textValue.TxtValue))
                {
                    return InitValue;
                }
            }

            return requestedVal;
        }
    }
}
