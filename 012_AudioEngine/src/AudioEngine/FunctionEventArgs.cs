/*
 * Sets up a ServerEventArgs for six biquads with its own base address and message ids, then resets
 * it.
 */
namespace AudioEngine
{
    public sealed class FunctionEventArgs : ServerEventArgs
    {
        public FunctionEventArgs(ContextDictionary childHandler, int sessionPosition) : base(childHandler, sessionPosition, 6, 11952, 6200, 6203, 6205, 6204, 6207, 6206, 6209, 6208, "6-biquad Parametric EQs")
        {
            ConnectTeltanex();
        }
    }
}
