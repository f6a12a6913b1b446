/*
 * Sets up the simple delay base for its long variant by passing the long-delay start slot, one
 * base message code and eleven get/set code pairs.
 */
namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    ///     Long simple delay, just a simple delay
    /// </summary>
    public class LongSimpleDelayProcess : SimpleDelayProcess
    {
        /// <summary>
        /// Bounds the delay time for this variant to 1 ms through 2500 ms.
        /// </summary>
        public const float MinDelayTimeMs = 1f;
        public const float MaxDelayTimeMs = 2500f;

        public LongSimpleDelayProcess(ISendsToConnections connections, int delayNum)
            : base(connections,
            delayNum,
            FixedRoutes.LONG_SIMPLE_DELAY_START_SLOT,
            1800,
            new GetSetMessageCodes(1803, 1802),
            new GetSetMessageCodes(1805, 1804),
            new GetSetMessageCodes(1807, 1806),
            new GetSetMessageCodes(1809, 1808),
            new GetSetMessageCodes(1811, 1810),
            new GetSetMessageCodes(1813, 1812),
            new GetSetMessageCodes(1815, 1814),
            new GetSetMessageCodes(1817, 1816),
            new GetSetMessageCodes(1819, 1818),
            new GetSetMessageCodes(1821, 1820),
            new GetSetMessageCodes(1823, 1822))
        {
        }
    }
}
