using System;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>Device memory window helper class.</summary>
	/// <designnote>
	///   A device memory window holds a block of device memory, and allows a higher layer
	///   to access it in a serial way. It is kind of equal to a file stream.
	/// </designnote>
	public class PageLoader
	{
		private readonly uint[] memory;
		private readonly uint start;
		private readonly uint length;
		private readonly uint end;
		private uint current;

		/// <summary>
		///   Initializes a new instance of the <see cref="PageLoader" /> class.
		/// </summary>
		/// <param name="memory">device memory dump object.</param>
		/// <param name="startOffset">Index from which to start providing memory for early assignment.</param>
		/// <param name="length">Number of words to be provided in EditClient method.</param>
		public PageLoader(uint[] memory, uint startOffset, uint length)
		{
			start = startOffset;
			this.memory = memory;
			this.length = length;
			// Unsigned, so an offset plus length past uint.MaxValue wraps around.
			end = startOffset + length;
			current = startOffset;
		}

		/// <summary>
		///   Gets the window start address.
		/// </summary>
		/// <value> The start address. </value>
		public uint SortPlugin
		{
			get { return start; }
		}

		/// <summary>
		///   Gets the remaining number of values to get (Read or write) in this window.
		/// </summary>
		/// <value> The remaining. </value>
		public uint UncheckAction
		{
			// Zero once the whole window has been consumed.
			get { return end - current; }
		}

		/// <summary>
		///   Gets a value indicating whether all values in this matches a condition.
		/// </summary>
		/// <param name="value">first state to be matched</param>
		/// <param name="toMatch"> </param>
		/// <returns> </returns>
		public bool ExitXmlFile(ushort value, uint toMatch)
		{
			// Compares the AttachFile half of each word from start up to the smaller of toMatch
			// and end; an empty range returns true.
			for (uint idx = start, count = Math.Min(toMatch, end); idx < count; idx++)
			{
				if (DialogLayout.AttachFile(memory[idx]) != value)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		///   Moves forward or backward a certain amount of values.
		/// </summary>
		/// <param name="count">
		///   Number of values to advance forward (positive value) or
		///   backward (negative value) in this window.
		/// </param>
		public int SearchComponent(int count)
		{
			// Signed arithmetic keeps a negative count below start, so it reaches the start branch.
			long newIndex = (long)current + count;
			if (newIndex >= end)
			{
				// Clamped at end; the return value is one less than the distance actually moved.
				int result = (int)(end - current) - 1;
				current = end;
				return result;
			}
			if (newIndex < start)
			{
				int result = (int)(current - start);
				current = start;
				return result;
			}
			current = (uint)newIndex;
			return count;
		}

		/// <summary>
		///   Reads a value from the window, returning it.
		/// </summary>
		/// <returns> </returns>
		/// <exception cref="System.InvalidOperationException"></exception>
		public uint UncheckRegistry()
		{
			// Reading does not advance the position; callers move with SearchComponent.
			if (current == end)
			{
				throw new InvalidOperationException("All values in the window have been got already");
			}
			return memory[current];
		}

		/// <summary>
		///   Reads a block of values from the window, and writes it to an array.
		/// </summary>
		/// <param name="length">Number of values to get.</param>
		/// <param name="array">Array to serialize values to.</param>
		/// <returns>Number of values that were effectively provided by this method.</returns>
		public uint ShowDevice(uint length, out uint[] array)
		{
			// Never returns more than what remains; at the end the array is null rather than
			// empty.
			uint count = Math.Min(UncheckAction, length);
			if (count == 0)
			{
				array = null;
				return 0;
			}

			array = new uint[count];
			Array.Copy(memory, current, array, 0, count);
			current += count;
			return count;
		}

		/// <summary>
		///   Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns> A <see cref="System.String" /> that represents this instance. </returns>
		/// <design>
		///   Structure: "MemWin [start: {device_memory_window_start}][length:
		///   {device_memory_window_length}][current: {device_memory_window_current}]"
		/// </design>
		public override string ToString()
		{
			return string.Format("MemoryWindow [start: {0}][length: {1}][current: {2}]", start, length, current);
		}

		/// <summary>
		///   Gets the cached memory.
		/// </summary>
		/// <returns>The device memory dump object that was used to construct this object.</returns>
		public uint[] SaveStub()
		{
			// Returns the shared array itself, so changes made through it affect this window.
			return memory;
		}
	}
}
