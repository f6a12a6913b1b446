using System;
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Wrapper class to encapsulate known facts (Max payload size, etc) 
    /// when building up ConMon messages to grant channel access.
    /// </summary>
    internal class PartitionEventArgs : DisposableObject
    {
        private readonly uint m_maxSize;
        private List<List<byte>> m_payloads;
        private List<byte> m_workingPayload = new List<byte>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionEventArgs"/> class.
        /// </summary>
        public PartitionEventArgs(ushort reservedSize)
        {
            // Payload room is the message limit less the reserved header bytes; for example a
            // limit of 1024 with 16 reserved leaves 1008 bytes for data.
            m_maxSize = MessagePayload.MaxSizeBytes - reservedSize;
        }

        /// <summary>
        /// Gets the maximum size in bytes of the payload.
        /// </summary>
        /// <value>
        /// The maximum size.
        /// </value>
        public uint SplitAssistantAndClearServer
        {
            get
            {
                return m_maxSize;
            }
        }

        /// <summary>
        /// Gets the count of TLVs currently owned by the working payload.
        /// </summary>
        /// <value>
        /// The TLV count.
        /// </value>
        public ushort CleanConfigAndClearServer
        {
            get
            {
                int count = 0;
                if (m_payloads != null)
                {
                    count += m_payloads.Count;
                }

                // The working payload counts only once it holds data, so a fresh instance reports
                // zero payloads.
                if (m_workingPayload.Count > 0)
                {
                    count += 1;
                }

                return (ushort)count;
            }
        }

        /// <summary>
        /// Gets the remaining space in bytes within the working payload.
        /// </summary>
        /// <value>
        /// The remaining empty data space.
        /// </value>
        public uint DisposePackageAndClearServer
        {
            get
            {
                // Stays non-negative because data is only added after the size check against this
                // same value.
                return SplitAssistantAndClearServer - (uint)m_workingPayload.Count;
            }
        }

        /// <summary>
        /// Gets an enumerable of the complete queue of data byte array to be written.
        /// </summary>
        /// <returns>Complete queue of data byte arrays.</returns>
        public IEnumerable<IEnumerable<byte>> ChangeAspectAndClearServer
        {
            get
            {
                if (m_payloads != null)
                {
                    foreach (var bytes in m_payloads)
                    {
                        yield return bytes;
                    }
                }

                // The working payload is yielded last, only when it holds data.
                if (m_workingPayload.Count > 0)
                {
                    yield return m_workingPayload;
                }
            }
        }

        /// <summary>
        /// Adds the working payload to the queue we are building up / preparing to be written.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown if we attempt to add a new working payload to the queue without adding any data to the payload.</exception>
        public void OrderServerAndClearServer()
        {
            // Queueing an empty payload would send a message with no data, so this is refused.
            if (m_workingPayload.Count == 0)
            {
                throw new InvalidOperationException("Working payload has not had any data added to it");
            }

            if (m_payloads == null)
            {
                m_payloads = new List<List<byte>> { m_workingPayload };
            }
            else
            {
                m_payloads.Add(m_workingPayload);
            }

            // A new list is started so later data does not alter the payload just queued.
            m_workingPayload = new List<byte>();
        }

        /// <summary>
        /// Attempts to add a TLV to the working payload.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>true if the data fits within the space available within the working payload, otherwise false.</returns>
        public bool CleanDialogAndClearServer(ICollection<byte> data)
        {
            // Data that does not fit is rejected whole rather than split; the caller is expected
            // to queue the current payload and retry.
            if (!TestNetworkAndClearServer((uint)data.Count))
            {
                return false;
            }

            m_workingPayload.AddRange(data);
            return true;
        }

        /// <summary>
        /// Determines whether this instance TLV could be added
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>
        ///   <c>true</c> if the space remaining in the current working buffer is at least the specified size; otherwise, <c>false</c>.
        /// </returns>
        public bool TestNetworkAndClearServer(uint size)
        {
            // A size exactly equal to the remaining space fits, filling the payload to its limit.
            return size <= DisposePackageAndClearServer;
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        /// <param name="canDisposeManagedResources">If set to true, can dispose managed resources.</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Both lists are dropped on dispose, so no member that reads them may be used
                // afterwards.
                m_workingPayload = null;
                m_payloads = null;
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
