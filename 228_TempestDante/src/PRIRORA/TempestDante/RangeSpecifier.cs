using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Represents a range within a collection of items.
    /// </summary>
	public class RangeSpecifier
    {
        private readonly uint? count;
        private readonly uint startingOffset;

        /// <summary>
        /// Represents the range of all items.
        /// </summary>
        public static RangeSpecifier All = new RangeSpecifier();

        /// <summary>
        /// Leaves count null and offset zero, so All selects every item.
        /// </summary>
        private RangeSpecifier()
        {
        }

		/// <summary>
		/// Creates a new instance of the <see cref="RangeSpecifier"/> class.
		/// </summary>
		/// <param name="count">The maximum number of items that the specifier represents.</param>
		/// <param name="startingOffset">The index of the first item represented.</param>
        public RangeSpecifier(uint count, uint startingOffset = 0)
        {
            this.count = count;
            this.startingOffset = startingOffset;
        }

		/// <summary>
		/// The maximum number of items that the specifier represents.
		/// </summary>
		public uint? Count
        {
            get { return count; }
        }

		/// <summary>
		/// The index of the first item represented.
		/// </summary>
        public uint StartingOffset
        {
            get { return startingOffset; }
        }

        /// <summary>
        /// Selects the items that a range specifier represents.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="elements">The items to select from.</param>
        /// <returns>The collection of items that the specifier represents.</returns>
        public IEnumerable<T> SelectRange<T>(IEnumerable<T> elements)
        {
            // Skip and Take are deferred, so the source is only read when the result is
            // enumerated. An offset past the end yields an empty sequence.
            var result = elements.Skip((int)StartingOffset);
            if (!count.HasValue)
            {
                return result;
            }

            // Example: count 3 and offset 2 over ten items select the items at indices 2, 3 and 4.
            return result.Take((int)count.Value);
        }
    }
}
