using System.Threading;

namespace PRIRORA.DeviceManagement.IO
{
    /// <summary>
    /// Base class for all tile-attached output components that need to monitor device connection 
    /// state or resend device state.
    /// </summary>
    public abstract class TileOutput
    {
        /// <summary>
        /// Instance count, used for generating unique output ids. 
        /// </summary>
        private static int s_idCounter;

        protected readonly int m_outputId;                
        protected readonly PriroraDevice m_tile;
        protected readonly int m_num;
        protected readonly object m_lockObject;

        public abstract void Resend();

        /// <summary>
        /// Ids come from an interlocked counter, so they stay unique even when outputs are created
        /// on several threads.
        /// </summary>
        protected TileOutput(PriroraDevice tile, int num)
        {
            m_outputId = Interlocked.Increment(ref s_idCounter);
            m_tile = tile;
            m_num = num;
            m_lockObject = new object();
        }

        public int Num => m_num;

        /// <summary>
        /// The key joins message code and output id, for example code 5 on output 3 gives "5_3",
        /// keeping messages of different outputs apart.
        /// </summary>
        public string GetMessageKey(byte messageCode) => $"{messageCode}_{m_outputId}";
    }
}
