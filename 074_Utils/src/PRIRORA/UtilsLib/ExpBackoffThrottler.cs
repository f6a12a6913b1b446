/*
 * Lets calls 1 to 10 through, then only multiples of 10 below 100, of 100 below 1000, and of 1000
 * after that; ResetState restarts the count.
 */
namespace PRIRORA.UtilsLib
{
    public class ExpBackoffThrottler : IThrottles
    {
        private int m_count;

        public static bool ShouldThrottle(int count)
        {
            return (count >= 10 && (count >= 100 || count % 10 != 0) && (count >= 1000 || count % 100 != 0) && count % 1000 != 0);
        }

        public bool ShouldThrottle()
        {
            return ShouldThrottle(++m_count);
        }

        public void ResetState()
        {
            m_count = 0;
        }
    }
}
