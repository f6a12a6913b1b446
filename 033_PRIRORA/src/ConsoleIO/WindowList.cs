/*
 * Immutable generic pair compared by value, built like the other two-member pair but with its own
 * hash seed and its own component names in the text form.
 */
#pragma warning disable RECS0041
using System;
using System.Collections.Generic;

namespace ConsoleIO
{
    sealed class WindowList<ComponentIndex, FontType>
    {
        readonly ComponentIndex componentValue;
        readonly FontType formatLabelValue;

        public WindowList(ComponentIndex component, FontType formatLabel)
        {
            this.componentValue = component;
            this.formatLabelValue = formatLabel;
        } 
        public ComponentIndex component { get { return this.componentValue; } }
        public FontType formatLabel { get { return this.formatLabelValue; } }

        public override bool Equals(object value)
        {
            // A null argument or a pair with different type arguments makes the cast fail, so
            // Equals returns false.
            var other = value as WindowList<ComponentIndex, FontType>;
            return other != null
                && EqualityComparer<ComponentIndex>.Default.Equals(this.componentValue, other.componentValue)
                && EqualityComparer<FontType>.Default.Equals(this.formatLabelValue, other.formatLabelValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The seed and multiplier mix the two component hashes in a fixed order, and
                // overflow wraps inside the unchecked block.
                int hash = -1311562358;
                hash = hash * -1521134295 + EqualityComparer<ComponentIndex>.Default.GetHashCode(this.componentValue);
                hash = hash * -1521134295 + EqualityComparer<FontType>.Default.GetHashCode(this.formatLabelValue);
                return hash;
            }
        }

        public override string ToString()
        {
            // Doubled braces print literal braces, and a null component prints as empty text; for
            // example (3, null) gives "{ component = 3, formatLabel =  }".
            return string.Format((IFormatProvider)null, "{{ component = {0}, formatLabel = {1} }}",
                this.componentValue?.ToString(), this.formatLabelValue?.ToString());
        }
    }
}
#pragma warning restore RECS0041
