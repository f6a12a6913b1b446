/*
 * Describes limits on a string: an optional character limit and a set of forbidden substrings. The
 * shared Default instance has no limit and forbids nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice
{
    public class StringFormatSpecifier
    {
        private readonly ushort? characterLimit;

        private StringFormatSpecifier(ushort? characterLimit = null) => this.characterLimit = characterLimit;

        public static readonly StringFormatSpecifier Default = new StringFormatSpecifier();

        public bool HasCharacterLimit => characterLimit != null;

        /// <summary>
        /// Try-style accessor: returns true with the limit when one is set, otherwise false with 0.
        /// </summary>
        public bool GetCharacterLimit(out ushort characterLimit)
        {
            if (this.characterLimit != null)
            {
                characterLimit = this.characterLimit.Value;
                return true;
            }

            characterLimit = 0;
            return false;
        }

        /// <summary>
        /// Empty here; overriding this is the only way to forbid substrings.
        /// </summary>
        public virtual IEnumerable<string> ForbiddenSubStrings => Enumerable.Empty<string>();
    }
}
