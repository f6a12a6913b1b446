/*
 * Converts an AutotunerMinLatency member into its latency in milliseconds.
 */
namespace PRIRORA.NetworkTypes
{
    public static class AutotunerMinLatencyExtensions
    {
        public static double ToMs(this AutotunerMinLatency minLatency)
        {
            switch (minLatency)
            {
                case AutotunerMinLatency.TwentyFiveMs: return 25.0;
                case AutotunerMinLatency.TenMs: return 10.0;
                case AutotunerMinLatency.OneMs: return 1.0;
                // Any other member, or an undefined value, gives 0.0 rather than throwing.
                default: return 0.0;
            }
        }
    }
}
