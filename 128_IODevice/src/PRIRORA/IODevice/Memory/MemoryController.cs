/*
 * Holds one 1024-word local memory image per daisy-chain index and relays it to a single listener.
 * SetMemory only checks ranges and hands 16-bit data to the derived SendValidatedData; the local
 * image changes only when UpdateMemory copies 32-bit words in. After each update, and whenever a
 * listener is set or refreshed, the listener receives whole chain arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// This class interfaces real controllers to the emulator
    /// </summary>
    public abstract class MemoryController
    {
        public interface IListener
        {
            void MemoryChangeHandler(int daisyChainIndex, int address, int count, uint[] changedMemory);
        }

        /// <summary>
        /// Number of 32-bit words held per daisy-chain index; every range check and full-memory
        /// notification uses it.
        /// </summary>
        public const int MemorySize = 1024;

        private readonly object _sync = new object();
        private readonly int _memoryNum;
        private readonly Dictionary<int, UInt32[]> _memoryByDaisyChain;
        private IListener _currentListener;

        protected MemoryController(int memoryNum, int daisyChainCount)
        {
            _memoryNum = memoryNum;
            // Keys are 0 to daisyChainCount - 1, each with its own zero-filled array; any other
            // index is rejected by the public methods.
            _memoryByDaisyChain = Enumerable.Range(0, daisyChainCount).ToDictionary(d => d, d => new UInt32[MemorySize]);
        }

        public int Index => _memoryNum;

        public void SetListener(IListener listener)
        {
            lock (_sync)
            {
                _currentListener = listener;
                // A new listener at once gets every chain from address 0 with count MemorySize, so
                // it starts with the complete image.
                NotifyListenerOfAllMemory();
            }
        }

        public void RefreshListener()
        {
            lock (_sync)
            {
                NotifyListenerOfAllMemory();
            }
        }

        public void SetMemory(int daisyChainIndex, int address, UInt16[] data)
        {
            if (!_memoryByDaisyChain.ContainsKey(daisyChainIndex))
            {
                throw new ArgumentException("Invalid daisy chain index", "daisyChainIndex");
            }
            if (address >= MemorySize)
            {
                throw new ArgumentException("Address is out of range", "address");
            }
            if (address + data.Length > MemorySize)
            {
                throw new ArgumentException("Block of data is too long", "data");
            }
            // Validation only; reads through GetMemory show new values only after UpdateMemory
            // brings them in.
            SendValidatedData(daisyChainIndex, address, data);
        }

        public uint[] GetMemory(int daisyChainIndex, int address, int length)
        {
            if (!_memoryByDaisyChain.ContainsKey(daisyChainIndex))
            {
                throw new ArgumentException("Invalid daisy chain index", "daisyChainIndex");
            }
            if (address >= MemorySize)
            {
                throw new ArgumentException("Address is out of range", "address");
            }
            if (address + length > MemorySize)
            {
                throw new ArgumentException("Length is too big", "length");
            }

            // Return the local memory
            var wholeMemoryArray =_memoryByDaisyChain[daisyChainIndex];
            var localMemoryArray = new UInt32[length];
            // Buffer.BlockCopy works in bytes, so word counts and offsets are multiplied by 4; for
            // address 10 and length 3, bytes 40 to 51 are copied.
            var byteCount = length*4;
            var startOffset = address * 4;
            Buffer.BlockCopy(wholeMemoryArray, startOffset, localMemoryArray, 0, byteCount);
            return localMemoryArray;
        }

        protected abstract void SendValidatedData(int daisyChainIndex, int address, UInt16[] data);

        public void UpdateMemory(int daisyChainIndex, int localStartingAddress, int count, UInt32[] updatedMemory)
        {
            if (!_memoryByDaisyChain.ContainsKey(daisyChainIndex))
            {
                throw new ArgumentException("Invalid daisy chain index", "daisyChainIndex");
            }

            var completeMemoryArray = _memoryByDaisyChain[daisyChainIndex];
            var byteCount = count*4;
            var startOffset = localStartingAddress*4;
            // The copy happens outside the lock; only the listener call is serialized with
            // SetListener and RefreshListener.
            Buffer.BlockCopy(updatedMemory, 0, completeMemoryArray, startOffset, byteCount);
            lock (_sync)
            {
                if (_currentListener != null)
                {
                    // The listener receives the whole chain array, not only the changed range,
                    // with address and count marking what changed.
                    _currentListener.MemoryChangeHandler(daisyChainIndex, localStartingAddress, count, completeMemoryArray);
                }
            }
        }

        private void NotifyListenerOfAllMemory()
        {
            if (_currentListener == null)
            {
                return;
            }
            foreach (var kvp in _memoryByDaisyChain)
            {
                _currentListener.MemoryChangeHandler(kvp.Key, 0, MemorySize, kvp.Value);
            }
        }
    }
}
