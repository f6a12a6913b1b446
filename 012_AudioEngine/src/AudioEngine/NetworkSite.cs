/*
 * Sets up a ServerEventArgs for ten biquads with its own base address and message ids, then resets
 * it.
 */
namespace AudioEngine
{
    public sealed class NetworkSite : ServerEventArgs
    {
        public NetworkSite(ContextDictionary childHandler, int sessionPosition) : base(childHandler, sessionPosition, 10, 7168, 1600, 1603, 1605, 1604, 1607, 1606, 1609, 1608, "10-biquad Parametric EQs")
        {
            ConnectTeltanex();
        }
    }
}
