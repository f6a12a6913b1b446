using System;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Contains the memory window for work to be done.  The window holds the whole block of memory supplied by the device.
	/// The <see cref="StartAddress"/> marks the start of the window which is available for work to be done.
	/// 
	/// The caller indicates how far through the window work has been done.
	/// </summary>
	public class MemoryWindow
	{
		/// <summary>
		/// The entire block of local memory
		/// </summary>
		private readonly uint[] _allMemory;

		/// <summary>
		/// The start address for work to be done
		/// </summary>
		private readonly uint _startAddress;

		/// <summary>
		/// The size of the window
		/// </summary>
		private readonly uint _windowSize;

		/// <summary>
		/// The one past the end address
		/// </summary>
		private readonly uint _oneAfterWindowEnd;

		/// <summary>
		/// The current address where work will be done
		/// </summary>
		private uint _currentAddress;

        /// <summary>
		/// Initializes a new instance of the <see cref="MemoryWindow"/> class.
		/// </summary>
		/// <param name="stampedWords">The memory from the controller.</param>
		/// <param name="startAddress">The start address.</param>
		/// <param name="windowSize">Size of the window.</param>
		public MemoryWindow(uint[] stampedWords, uint startAddress, uint windowSize)
        {
            _startAddress = startAddress;
            _allMemory = stampedWords;
            _windowSize = windowSize;
            // Exclusive end. Example: start 8 with size 4 gives 12, so addresses 8..11 are in the
            // window.
            _oneAfterWindowEnd = startAddress + windowSize;
            _currentAddress = startAddress;
        }

        /// <summary>
        /// Gets the start address of the window.
        /// </summary>
        /// <value>
        /// The start address.
        /// </value>
        public uint StartAddress => _startAddress;

        /// <summary>
        /// Gets the number of words remaining.
        /// </summary>
        /// <value>
        /// The remaining.
        /// </value>
        public uint Remaining => _oneAfterWindowEnd - _currentAddress;

        /// <summary>
		/// Checks the header id of all remaining blocks in the window
		/// </summary>
		/// <param name="expectedHeaderId">The expected header id.</param>
		/// <param name="maxSizeOfWindow">The maximum size of a window.  This must be in the frame of reference of the start address given at construction</param>
		/// <returns></returns>
		public bool ValidateAgainstHeaderId(UInt16 expectedHeaderId, uint maxSizeOfWindow)
        {
		    // maxSizeOfWindow is an address in the frame of the start address, so it is compared
		    // with the exclusive end as it is.
		    var lastAddress = Math.Min(maxSizeOfWindow, _oneAfterWindowEnd);

            for (var i = _startAddress; i < lastAddress; i++)
            {
                if (StampedWordExtensions.GetHeaderId(_allMemory[(int) i]) != expectedHeaderId)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Mark that a number of words have been processed.
        /// </summary>
        /// <param name="count">The number of words to move forwards (if positive) or backwards (if negative).</param>
        /// <returns>
        /// The number of words moved. When the move is limited by the end or the start of the window,
        /// this is the limited number.
        /// </returns>
        public int Move(int count)
        {
            // The sum is done in long so a negative count does not wrap during addition; the
            // result is clamped to the window below.
            var newAddress = _currentAddress + (long)count;
            if (newAddress >= _oneAfterWindowEnd)
            {
                var movedToEnd = _oneAfterWindowEnd - _currentAddress - 1;
                _currentAddress = _oneAfterWindowEnd;
                return (int) movedToEnd;
            }
            if (newAddress < _startAddress)
            {
                var movedToStart = _currentAddress - _startAddress;
                _currentAddress = _startAddress;
                return -(int) movedToStart;
            }
            _currentAddress = (uint)newAddress;
            return count;
        }

        /// <summary>
        /// Gets the current memory window value.
        /// </summary>
        /// <returns>The current value</returns>
        /// <exception cref="InvalidOperationException">If all values in the current window have been got</exception>
        /// <remarks>This method does not move the current memory window.  Move the window using <see cref="Move"/> keeping in
        /// mind that this may return less than number of words asked to be moved.
        /// </remarks>
        public uint GetCurrent()
        {
            // The current address may equal the exclusive end once every word is taken, so reading
            // there is rejected.
            if (_currentAddress == _oneAfterWindowEnd)
            {
                throw new InvalidOperationException("All values in the window have been got already");
            }
            return _allMemory[(int) _currentAddress];
        }

        /// <summary>
        /// Get up to a number of words to be processed, moving the current address.  This method is preferable if
        /// the memory in this window is going to be processed in blocks.
        /// </summary>
        /// <param name="maxCount">The maximum words to take</param>
        /// <param name="buffer">The buffer allocated by this method, or <c>null</c> if there are no remaining words</param>
        /// <returns>The count of values taken into <paramref name="buffer"/>.  If it is zero (0), then <paramref name="buffer"/>
        /// will be <c>null</c>.
        /// </returns>
        public uint Take(uint maxCount, out uint[] buffer)
        {
            var remaining = Remaining;
            // Clamped to the words left. Example: 3 remaining with maxCount 10 takes 3 and
            // advances by 3.
            var take = Math.Min(remaining, maxCount);
            if (take == 0)
            {
                buffer = null;
                return 0;
            }
            buffer = new uint[take];
            Array.Copy(_allMemory, (long) _currentAddress, buffer, 0L, (long) take);
            _currentAddress += take;
            return take;
        }

        public override string ToString()
        {
            return string.Format("MemoryWindow [start: {0}][length: {1}][current: {2}]", StartAddress, _windowSize, _currentAddress);
        }

        /// <summary>
        /// Gets all the memory for this window
        /// </summary>
        /// <returns></returns>
        public uint[] GetMemory()
        {
            // The whole backing array, not just the window, so indices are absolute addresses, not
            // offsets from StartAddress.
            return _allMemory;
        }
	}
}
