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
        public abstract bool IsInvalidated { [return: MarshalAs(UnmanagedType.U1)] get; }

        private static UInt32 s_currentId = 0;

        private UInt32 m_id;
    }
}
