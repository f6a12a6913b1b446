/*
 * An immutable record of whether routing is ready, the transmit and receive channel counts and a
 * link byte. The constructor sets these once and they are only read afterwards.
 */
using System.Runtime.InteropServices;

namespace SolteRen.ConMon
{
    public class RoutingReadyStatus
    {
        private bool m_isReady;
        private ushort m_numTxChannels;
        private ushort m_numRxChannels;
        private byte m_link;

        /// <summary>
        /// The values are stored as given. The U1 attribute gives isReady a one-byte form when the
        /// constructor is called through native interop.
        /// </summary>
        public RoutingReadyStatus([MarshalAs(UnmanagedType.U1)] bool isReady, ushort numTxChannels, ushort numRxChannels, byte link)
        {
            this.m_isReady = isReady;
            this.m_numTxChannels = numTxChannels;
            this.m_numRxChannels = numRxChannels;
            this.m_link = link;
        }

        #region Properties
        public bool IsReady
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return this.m_isReady; }
        }

        public ushort NumTxChannels
        {
            get { return this.m_numTxChannels; }
        }

        public ushort NumRxChannels
        {
            get { return this.m_numRxChannels; }
        }

        public byte Link
        {
            get { return this.m_link; }
        }
        #endregion
    }
}
