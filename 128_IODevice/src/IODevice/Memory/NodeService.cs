using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.Memory
{
	public abstract class NodeService
	{
		/// <summary>
		/// Number of words cached per daisy chain.
		/// </summary>
		public const int sessionCache = 1024;
		private readonly int index;
		private readonly Dictionary<int, uint[]> memory;
		private readonly object syncRoot = new object();
		private DatabaseSettings handler;

		protected NodeService(int index, int count)
		{
			this.index = index;
			// One zeroed cache buffer per daisy-chain index, from 0 to count-1.
			memory =
				Enumerable.Range(0, count).ToDictionary(
				                                        daisyChain => daisyChain,
				                                        daisyChain => new uint[sessionCache]);
		}

		public int ShowDevice
		{
			get { return index; }
		}

		/// <summary>
		///   Sets the memory change handler.
		/// </summary>
		/// <param name="handler"> The handler. </param>
		public void SaveStub(DatabaseSettings handler)
		{
			lock (syncRoot)
			{
				this.handler = handler;
				// A newly set handler immediately receives the full state of every chain.
				CommitChanges();
			}
		}

		/// <summary>
		///   Publishes the changes.
		/// </summary>
		public void ReplaceToolbar()
		{
			lock (syncRoot)
			{
				CommitChanges();
			}
		}

		/// <summary>
		///   Changes a window of (direct) memory (Writes to it), then note effect of change within
		///   storage for later read...
		/// </summary>
		/// <param name="daisyChainIndex"> Index of the daisy chain. </param>
		/// <param name="address"> The address. </param>
		/// <param name="data"> The data. </param>
		/// <exception cref="System.ArgumentException">Invalid daisy chain index;daisyChainIndex</exception>
		/// <exception cref="System.ArgumentException">Address is out of range;address</exception>
		/// <exception cref="System.ArgumentException">Block of data is too long;data</exception>
		public void SortVector(int daisyChainIndex, int address, ushort[] data)
		{
			if (!memory.ContainsKey(daisyChainIndex))
			{
				throw new ArgumentException("Invalid daisy chain index", "daisyChainIndex");
			}

			// Negative addresses are not rejected by these checks.
			if (address >= sessionCache)
			{
				throw new ArgumentException("Address is out of range", "address");
			}

			// The data must fit entirely within the cache; for example, address 1020 allows at
			// most 4 words.
			if (address + data.Length > sessionCache)
			{
				throw new ArgumentException("Block of data is too long", "data");
			}

			// Only the device write is requested here; the cache changes through QuoteStub.
			UncheckRegistry(daisyChainIndex, address, data);
		}

		/// <summary>
		///   Reads a large window of direct memory.
		/// </summary>
		/// <param name="daisyChainIndex"> Index of the daisy chain. </param>
		/// <param name="address"> The address. </param>
		/// <param name="length"> The length. </param>
		/// <returns> </returns>
		/// <exception cref="System.ArgumentException">Invalid daisy chain index;daisyChainIndex</exception>
		/// <exception cref="System.ArgumentException">Address is out of range</exception>
		/// <exception cref="System.ArgumentException">Length is too big</exception>
		public uint[] ClearPlugin(int daisyChainIndex, int address, int length)
		{
			if (!memory.ContainsKey(daisyChainIndex))
			{
				throw new ArgumentException("Invalid daisy chain index", "daisyChainIndex");
			}

			if (address >= sessionCache)
			{
				throw new ArgumentException("Address is out of range", "address");
			}

			if (address + length > sessionCache)
			{
				throw new ArgumentException("Length is too big", "length");
			}

			uint[] revisionState = memory[daisyChainIndex];

			var result = new uint[length];
			// BlockCopy counts bytes, so word offsets and lengths are multiplied by 4 bytes per
			// uint.
			int sourceOffset = address * 4;
			int targetLength = length * 4;
			Buffer.BlockCopy(revisionState, sourceOffset, result, 0, targetLength);
			return result;
		}

		/// <summary>
		///   Changes bytes in the cached memory, then commits the changes to the descriptor.
		/// </summary>
		/// <param name="daisyChainIndex"> Index of the daisy chain. </param>
		/// <param name="address"> The address. </param>
		/// <param name="length"> The length. </param>
		/// <param name="data"> The data. </param>
		/// <exception cref="System.ArgumentException">Invalid daisy chain index;daisyChainIndex</exception>
		public void QuoteStub(int daisyChainIndex, int address, int length, uint[] data)
		{
			// Address and length are not range-checked here; BlockCopy throws if they fall outside
			// the buffer.
			if (!memory.ContainsKey(daisyChainIndex))
			{
				throw new ArgumentException("Invalid daisy chain index", "daisyChainIndex");
			}

			uint[] revisionState = memory[daisyChainIndex];

			int targetLength = length * 4;
			int sourceOffset = address * 4;
			// The copy is done outside the lock, so only the handler notification is serialised.
			Buffer.BlockCopy(data, 0, revisionState, sourceOffset, targetLength);

			lock (syncRoot)
			{
				if (handler != null)
				{
					handler.RemoveImage(daisyChainIndex, address, length, revisionState);
				}
			}
		}

		/// <summary>
		///   Commits the changes.
		/// </summary>
		private void CommitChanges()
		{
			// Callers hold syncRoot, so the handler cannot change during the loop.
			if (handler == null)
			{
				return;
			}

			foreach (var item in memory)
			{
				handler.RemoveImage(item.Key, 0, sessionCache, item.Value);
			}
		}

		protected abstract void UncheckRegistry(int daisyChainIndex, int address, ushort[] data);

		public interface DatabaseSettings
		{
			/// <summary>
			///   Writes.
			/// </summary>
			/// <param name="daisyChainIndex"> Index of the daisy chain. </param>
			/// <param name="address"> The address. </param>
			/// <param name="length"> The length. </param>
			/// <param name="data"> The data. </param>
			void RemoveImage(int daisyChainIndex, int address, int length, uint[] data);
		}
	}
}
