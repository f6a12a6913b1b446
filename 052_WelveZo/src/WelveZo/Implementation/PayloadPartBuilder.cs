using SolteRen.ConMon;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Collects payload data into parts, each of which fits into a single message
    /// after room has been left for the message header.
    /// </summary>
    internal class PayloadPartBuilder : PRIRORA.UtilsLib.DisposableObject
    {
        private readonly uint maxPartSize;
        private List<List<byte>> completedParts;
        private List<byte> currentPart = new List<byte>();

        public PayloadPartBuilder(ushort headerSize)
        {
            // If headerSize exceeded MessagePayload.MaxSizeBytes, the subtraction would wrap to a
            // very large uint.
            maxPartSize = MessagePayload.MaxSizeBytes - headerSize;
        }

        public uint MaxPartSize
        {
            get { return maxPartSize; }
        }

        /// <summary>
        /// The current part counts only once it holds data; completed parts are created lazily, so
        /// null means none.
        /// </summary>
        public ushort PartCount => (ushort)((completedParts?.Count ?? 0) + ((currentPart.Count > 0) ? 1 : 0));

        /// <summary>
        /// Never negative, since TryAppend only adds data that fits within MaxPartSize.
        /// </summary>
        public uint RemainingSpace => (uint)(MaxPartSize - currentPart.Count);

        public IEnumerable<IEnumerable<byte>> Parts
        {
            get
            {
                if (completedParts != null)
                {
                    foreach (List<byte> partList in completedParts)
                    {
                        yield return partList;
                    }
                }

                // The current part is yielded only when it holds data, as PartCount counts it.
                if (currentPart.Count > 0)
                {
                    yield return currentPart;
                }
            }
        }

        /// <summary>
        /// An empty part cannot be completed, so no completed part is ever empty.
        /// </summary>
        public void CompleteCurrentPart()
        {
            if (currentPart.Count == 0)
            {
                throw new InvalidOperationException("Working payload has not had any data added to it");
            }

            if (completedParts == null)
            {
                completedParts = new List<List<byte>> { currentPart };
            }
            else
            {
                completedParts.Add(currentPart);
            }

            currentPart = new List<byte>();
        }

        /// <summary>
        /// Data is appended all at once or not at all; a part is never split across calls.
        /// </summary>
        public bool TryAppend(ICollection<byte> data)
        {
            if (!CanAppend((uint)data.Count()))
            {
                return false;
            }

            currentPart.AddRange(data);

            return true;
        }

        public bool CanAppend(uint size)
        {
            return size <= RemainingSpace;
        }

        /// <summary>
        /// Releases the collected payload data.
        /// </summary>
        /// <param name="canDisposeManagedResources"><c>true</c> if managed resources may be disposed.</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                currentPart = null;
                completedParts = null;
            }
            finally
            {
                // Be sure to call the base class implementation
                // of this method before returning.
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
