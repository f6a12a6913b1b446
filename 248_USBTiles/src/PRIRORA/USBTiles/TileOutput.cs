/*
 * Base for tile outputs: each instance gets a process-wide unique id from an interlocked counter
 * starting at 1, along with its own lock object, tile and number.
 */
using System.Threading;




namespace PRIRORA.USBTiles
{

    public abstract class TileOutput
    {
        private static int s_Counter;

        protected readonly int m_outputId;
        protected readonly Tile m_tile;
        protected readonly int m_num;
        protected readonly object m_lockObject;

        public abstract void Resend();

        protected TileOutput(Tile tile, int num)
        {
            m_outputId = Interlocked.Increment(ref s_Counter);
            m_tile = tile;
            m_num = num;
            m_lockObject = new object();
        }

        public int Num
        {
            get { return m_num; }
        }

        public string GetMessageKey(byte messageCode)
        {
            // For example, message code 5 on output id 12 gives "5_12", so keys differ between
            // outputs.
            return string.Format("{0}_{1}", messageCode, m_outputId);
        }
    }
}
