using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Imitates a virtual memory that is connected to one or multiple daisy chains
    /// </summary>
    public abstract class MemoryDesignerRegistryTree
    {
        /// <summary>
        /// Number of words in a memory page/reservation. Must be at least 1024
        /// </summary>
        public const int parentVersion = 1024;

        /// <summary>
        /// Number of attached daisy chains
        /// </summary>
        private readonly int daisyChainCount;

        /// <summary>
        /// Holds data of all attached daisy chains
        /// </summary>
        private readonly Dictionary<int, uint[]> chainData;

        /// <summary>
        /// The <see cref="PaneLayoutRegistryTree"/> instance that gets notified about changes of the memory state
        /// </summary>
        private PaneLayoutRegistryTree observer;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryDesignerRegistryTree"/> class
        /// </summary>
        /// <param name="daisyChainCount">Number of daisy chains</param>
        /// <param name="chainIndexCount">Number of daisy chain indices that hold data</param>
        protected MemoryDesignerRegistryTree(int daisyChainCount, int chainIndexCount)
        {
            this.daisyChainCount = daisyChainCount;
            // Chain indices run from 0 to chainIndexCount - 1, each with its own zeroed buffer of
            // parentVersion words; daisyChainCount is only stored and never limits these keys.
            chainData = Enumerable.Range(0, chainIndexCount).ToDictionary(GetIndex, CreateChainData);
        }

        /// <summary>
        /// Gets the number of daisy chains
        /// </summary>
        public int DisconnectDialog
        {
            get { return daisyChainCount; }
        }

        /// <summary>
        /// Sets/changes the <see cref="PaneLayoutRegistryTree"/> that gets notified about changes of the memory state.
        /// If <paramref name="newObserver"/> is null, then no notification is sent
        /// </summary>
        public void SortForm(PaneLayoutRegistryTree newObserver)
        {
            // Swapping the observer and the full resend share one lock, so a write running in
            // ResolveDockingPane can't notify an observer that is being replaced halfway.
            lock (syncRoot)
            {
                // Track new memory observer
                observer = newObserver;

                // A newly attached observer at once gets the whole content of every chain, so it
                // doesn't need to wait for the next write to be in step.
                NotifyObserver();
            }
        }

        /// <summary>
        /// Notifies the attached <see cref="PaneLayoutRegistryTree"/> (if any) of current memory content
        /// </summary>
        public void LoadWindow()
        {
            lock (syncRoot)
                NotifyObserver();
        }

        /// <summary>
        /// Writes a block of data to the current memory content
        /// </summary>
        /// <param name="index">Index of the daisy chain</param>
        /// <param name="addr">Start address to write data to</param>
        /// <param name="data">The data to write</param>
        public void QuoteSymbol(int index, int addr, ushort[] data)
        {
            if (!chainData.ContainsKey(index))
                throw new ArgumentException(@"Invalid daisy chain index", @"daisyChainIndex");

            // Range checks come before SplitStore, so derived classes receive only blocks that fit
            // inside one page.
            if (addr >= parentVersion)
                throw new ArgumentException(@"Address is out of range", @"address");

            // For example, addr 1000 with 30 words reaches 1030 > 1024 and is rejected, while 24
            // words end exactly at the limit and are accepted.
            if ((addr + data.Length) > parentVersion)
                throw new ArgumentException(@"Block of data is too long", @"data");

            // Do the actual writing
            SplitStore(index, addr, data);
        }

        /// <summary>
        /// Copies a block of words from the current memory content
        /// </summary>
        /// <param name="daisyIndex">Index of the daisy chain</param>
        /// <param name="start">Address to read words from</param>
        /// <param name="length">Number of words to read</param>
        public uint[] RebuildImage(int daisyIndex, int start, int length)
        {
            if (!chainData.ContainsKey(daisyIndex))
                throw new ArgumentException(@"Invalid daisy chain index", @"daisyChainIndex");

            if (start >= parentVersion)
                throw new ArgumentException(@"Address is out of range", @"address");

            if ((start + length) > parentVersion)
                throw new ArgumentException(@"Length is too big", @"length");

            uint[] resultBuffer = chainData[daisyIndex];

            var words = new uint[length];

            // Buffer.BlockCopy counts in bytes and each uint is 4 bytes, so word 10 starts at byte
            // 40.
            var startByte = start * 4;
            var amountBytes = length * 4;

            // The result is a copy, so changing the returned array leaves the chain buffer
            // untouched.
            Buffer.BlockCopy(resultBuffer, startByte, words, 0, amountBytes);
            return words;
        }

        protected abstract void SplitStore(int index, int addr, ushort[] data);

        /// <summary>
        /// Copies a block of words to the current memory content and notifies the observer
        /// </summary>
        /// <param name="daisyIndex"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <param name="words"></param>
        public void ResolveDockingPane(int daisyIndex, int start, int length, uint[] words)
        {
            if (!chainData.ContainsKey(daisyIndex))
                throw new ArgumentException(@"Invalid daisy chain index", @"daisyChainIndex");

            // Does the writing
            var targetBuffer = chainData[daisyIndex];
            // Unlike the read and write paths, start and length are not range checked here, so a
            // block running past parentVersion makes BlockCopy throw.
            var targetOffset = length*4;
            var sourceOffset = start*4;
            // The copy runs outside syncRoot; only the notification below is locked.
            Buffer.BlockCopy(words, 0, targetBuffer, sourceOffset, targetOffset);

            // Alerts with the changes
            lock (syncRoot)
            {
                // The observer receives the whole chain buffer together with the changed range,
                // not just the changed words.
                if (observer != null)
                    observer.JoinAspect(daisyIndex, start, length, targetBuffer);
            }
        }

        /// <summary>
        /// Intended for synchronizations with <see cref="PaneLayoutRegistryTree"/> instance
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Notifies the attached <see cref="PaneLayoutRegistryTree"/> (if any) of current memory content
        /// </summary>
        private void NotifyObserver()
        {
            if (observer == null)
                return;

            // Scans what is in the memory and notifies about this
            foreach (var pair in chainData)
                observer.JoinAspect(pair.Key, 0, parentVersion, pair.Value);
        }

        /// <summary>
        /// Key selector for the chain dictionary: the chain index is used directly as the key.
        /// </summary>
        private static int GetIndex(int index)
        {
            return index;
        }

        /// <summary>
        /// The index is ignored; every chain gets the same page size.
        /// </summary>
        private static uint[] CreateChainData(int index)
        {
            return new uint[parentVersion];
        }

        /// <summary>
        /// The interface of the class that would like to track the memory state
        /// </summary>
        public interface PaneLayoutRegistryTree
        {
            /// <summary>
            /// Notifies that the memory state has been changed
            /// </summary>
            void JoinAspect(int daisyIndex, int start, int length, uint[] words);
        }
    }
}
