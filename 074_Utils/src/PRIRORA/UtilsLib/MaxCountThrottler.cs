/*
 * Passes the first maxCount calls and throttles every later one until ResetState; with maxCount 3,
 * the fourth call is throttled.
 */
namespace PRIRORA.UtilsLib
{
    public class MaxCountThrottler : IThrottles
    {
        private readonly int m_maxCount;
        private int m_count;

        public MaxCountThrottler(int maxCount)
        {
            m_maxCount = maxCount;
        }

        public bool ShouldThrottle()
        {
            return ++m_count > m_maxCount;
        }

        public void ResetState()
        {
            m_count = 0;
        }
    }
}
