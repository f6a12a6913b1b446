/*
 * Sets up the crossfading EQ base for ten biquads with a fixed start slot, message codes and
 * label, then calls Init.
 */
namespace PRIRORA.AudioEngineLib
{
    public sealed class Parametric10EqProcess : CrossfadingEqFxProcess
    {
        public Parametric10EqProcess(ISendsToConnections connections, int num) :
            base(connections, num, 10, FixedRoutes.PARAMETRIC_EQ_10_START_SLOT, 1600, 1603, 1605, 1604, 1607, 1606, 1609, 1608, "10-biquad Parametric EQs") { Init(); }
    }
}
