using System.Net.Sockets;

namespace PRIRORA.TabletBridge
{
    // State object for reading client data asynchronously  
    public class StateObject {
        public Socket m_workSocket = null;         // Client  socket.  
        public const int BufferSize = 1024;        // Size of receive buffer.  
        public byte[] m_buffer = new byte[BufferSize];       // Receive buffer.  
        /// <summary>
        /// Offset into m_buffer where the next read continues; must stay below BufferSize, 1024.
        /// </summary>
        public int m_overflowIndex = 0;
    }  
}
