using System;
using System.Runtime.InteropServices;

namespace SolteRen.Browsing
{
#pragma warning disable 3009
    public abstract class NetworkNode
    {
        internal NetworkNode()
        {
            // Ids start at 1 and increase per instance; the increment is not thread safe and wraps
            // after uint.MaxValue.
            s_currentId++;
            m_id = s_currentId;
        }

        internal virtual void Refresh() {}
        internal abstract void Invalidate();

        public UInt32 NetworkNodeId { get { return m_id; } }

        /// <summary>
        /// The node's name; empty for a node that has none.
        /// </summary>
        public virtual string Name { get { return String.Empty; } }

        /// <summary>
        /// Asks the library to reconfirm the node and, optionally, its children; a node that cannot
        /// be reconfirmed answers AUD_ERR_NOTSUPPORTED.
        /// </summary>
        public virtual uint Reconfirm([MarshalAs(UnmanagedType.U1)] bool includeChildren) { return (uint)Result.AUD_ERR_NOTSUPPORTED; }
        public abstract bool IsInvalidated { [return: MarshalAs(UnmanagedType.U1)] get; }

        private static UInt32 s_currentId = 0;

        private UInt32 m_id;
    }
}
