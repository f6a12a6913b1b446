/*
 * Sets up the basic delay base class for its long variant, passing a fixed label, a set of message
 * codes and the long-delay start slot, and raises the maximum delay to 960000 samples.
 */
namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    ///     Long Basic delay.
    /// </summary>
    public class LongBasicDelayProcess : BasicDelayProcess
    {
        /// <summary>
        /// Has no body; all state and messaging come from the base class.
        /// </summary>
        public LongBasicDelayProcess(ISendsToConnections connections, int num)
            : base(connections,
                  num,
                  "Long",
                  8200,
                  8203,
                  8206,
                  8207,
                  8204,
                  8205,
                  8208,
                  8209,
                  FixedRoutes.LONG_BASIC_DELAY_START_SLOT)
        {
        }

        /// <summary>
        /// 5 seconds @ 192khz = 960000
        /// </summary>
        public override uint MaxDelaySamples => 960000u;
    }
}
