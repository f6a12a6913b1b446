namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Write any number of shorts into the current memory's range.
    /// </summary>
    public interface IWritesMemory
    {
        /// <summary>
        /// Write a value to memory
        /// </summary>
        /// <param name="address">The write address</param>
        /// <param name="theInt">The value to write</param>
        /// <returns>True if the write returns success, false otherwise</returns>
        bool WriteMemory(uint address, ushort theInt);

        /// <summary>
        /// Write an array of values to memory
        /// </summary>
        /// <param name="address">The base address to which the array is to be written</param>
        /// <param name="data">The array of values to write</param>
        /// <returns>true if the write returns success, false otherwise</returns>
        bool WriteMemory(uint address, ushort[] data);
        /// <summary>
        /// Write the contents of a C# string to an array of ushorts, the length of the
        /// string (including terminating zeroes) up to a provided limit. This
        /// facility is useful for operations in which a string is required to be stored
        /// in contiguous memory. if the string is shorter than the limit, all
        /// remaining primitves will be set to value 0. This writes to device memory in a bigendian manner -- the first
        /// character in the string is in word 0.
        /// </summary>
        /// <param name="theString">string to write to device memory.</param>
        /// <param name="address">Base address for memory write.</param>
        /// <param name="maxWords">Maximum number of WORDs used for the string. Strings
        /// longer than this value are truncated to the maximum.</param>
        /// <param name="styles">Byte expansion style and byte order writing flags. This manager
        /// will always truncate strings in an array-bounds-valid manner. The byte expansion styles (8-bit or wide 16 bit) apply to all
        /// terminating conditions. Add AlwaysWriteNUL if you wish to pad the string to the array bounds with NUL
        /// values. AlwaysTruncate will truncate the string if it's bigger than the storage window. Add InvertByteOrder to write the
        /// low order byte to byte 1.</param>
        /// <returns>True if the string was zero terminated, false if the string was truncated.</returns>
        bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles);
    }
}
