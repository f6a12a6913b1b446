/*
 * Request data for a performance change: a latency and a frames-per-packet value. Both are
 * settable, with no checks on either range.
 */
namespace SolteRen.Routing
{
    public class PerformanceRequest : RequestWithCallback<PerformanceRequest>
    {
        private uint m_latency;
        private ushort m_framesPerPacket;

        public uint Latency
        {
            get { return m_latency; }
            set { m_latency = value; }
        }

        public ushort FramesPerPacket
        {
            get { return m_framesPerPacket; }
            set { m_framesPerPacket = value; }
        }
    }
}
