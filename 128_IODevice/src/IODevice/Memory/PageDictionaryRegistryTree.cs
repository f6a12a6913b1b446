using System;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Describes a page/window of memory 
    /// </summary>
    public class PageDictionaryRegistryTree
    {
        /// <summary>
        /// A buffer where all data from daisy chains is stored
        /// </summary>
        private readonly uint[] data;

        /// <summary>
        /// Start address of the window
        /// </summary>
        private readonly uint start;

        /// <summary>
        /// Length of the window
        /// </summary>
        private readonly uint length;

        /// <summary>
        /// Holds the end address of the window
        /// </summary>
        private readonly uint end;

        /// <summary>
        /// Holds the current address of the window
        /// </summary>
        private uint current;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageDictionaryRegistryTree"/> class
        /// </summary>
        /// <param name="data">Array of words to read the data from</param>
        /// <param name="start">Start address of the window</param>
        /// <param name="length">Length of the window</param>
        [SuppressMessage("ReSharper", "ParameterHidesMemberInSuperType")]
        public PageDictionaryRegistryTree(uint[] data, uint start, uint length)
        {
            this.start = start;
            this.data = data;
            this.length = length;

            // end is one past the last word, so the window covers start to end - 1, and on uint
            // overflow end wraps around.
            end = start + length;
            // Reading begins at the window start; current always stays between start and end.
            current = start;
        }

        /// <summary>
        /// Returns the start address of the window
        /// </summary>
        public uint InsertPane
        {
            get { return start; }
        }

        /// <summary>
        /// Returns the number of words left to be read from the window
        /// </summary>
        public uint LoadControl
        {
            // When current == end, no words are left and SplitStore throws.
            get { return end - current; }
        }

        /// <summary>
        /// Compares the memory window options with the given
        /// </summary>
        /// <param name="value">The value to compare the memory window with</param>
        /// <param name="address">The address the comparison is limited by</param>
        /// <returns>Returns true if the memory window options match the given data or false due otherwise</returns>
        public bool QuoteOptions(ushort value, uint address)
        {
            var length = Math.Min(address - start, end);
            for (var i = start; i < length; i++)
            {
                if (DiskDictionaryRegistryTree.TestStream(data[i]) != value)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the current address of the window by "skip" words
        /// </summary>
        /// <param name="skip">Number of words that current address will be shifted to</param>
        /// <returns>Returns how much the current address of the window has been actually shifted</returns>
        public int NavigateSolution(int skip)
        {
            // Count how much changed
            var address = (uint)(current + skip);

            // The unsigned cast turns a negative result into a large value, so an overshoot below
            // zero also takes this branch.
            if (address >= end)
            {
                // Address gone past the end of the window, return the very tail
                var skipped = (int)(end - current - 1);
                current = end;
                return skipped;
            }
            
            if (address < start)
            {
                // Address below the start of the window, return the very beginning
                var skipped = (int)(current - start);
                current = start;
                return skipped;
            }

            // Address is strictly inside the window, everything's fine
            current = address;
            return skip;
        }

        /// <summary>
        /// Returns the value at the current address of the window
        /// </summary>
        public uint SplitStore()
        {
            // At end the index would point just past the window, so reading is refused.
            if (current == end)
                throw new InvalidOperationException(@"All values in the window have been got already");

            // Returns the value
            return data[current];
        }

        /// <summary>
        /// Reads as many as possible uint starting from current address but no more than <paramref name="count"/>,
        /// increments current address by the number of these items
        /// </summary>
        /// <param name="count">Number of uint we would like to read</param>
        /// <param name="words">An array which is filled with memory window data</param>
        /// <returns>Number of actually read words</returns>
        public uint DisconnectDialog(uint count, out uint[] words)
        {
            // Never reads past the window end: with 3 words left and count 10, only 3 are copied.
            var length = Math.Min(LoadControl, count);
            if (length == 0)
            {
                // An empty read gives null instead of an empty array; callers must check the
                // returned count.
                words = null;
                return 0;
            }

            words = new uint[length];
            Array.Copy(data, current, words, 0, length);
            // current moves forward by the number actually read, so the next read continues right
            // after it.
            current += length;

            return length;
        }

        /// <summary>
        /// Returns a string description of this object
        /// </summary>
        public override string ToString()
        {
            return string.Format(@"MemoryWindow [start: {0}][length: {1}][current: {2}]", start, length, current);
        }

        /// <summary>
        /// Returns this memory window's underlying data to the caller (for debugging purposes)
        /// </summary>
        public uint[] SortForm()
        {
            // The live buffer is returned, not a copy, so writing to it changes the window's data.
            return data;
        }
    }
}
