/*
 * Sets up the crossfading EQ base for six biquads with its own start slot, message codes and
 * label, then calls Init.
 */
namespace PRIRORA.AudioEngineLib
{
    public sealed class Parametric6EqProcess : CrossfadingEqFxProcess
    {
        public Parametric6EqProcess(ISendsToConnections connections, int num) :
            base(connections, num, 6, FixedRoutes.PARAMETRIC_EQ_6_START_SLOT, 6200, 6203, 6205, 6204, 6207, 6206, 6209, 6208, "6-biquad Parametric EQs") { Init(); }
    }
}
