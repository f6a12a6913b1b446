/*
 * Extension that wraps a DSP object together with the default leg index zero.
 */
using PRIRORA.RoutingEngine;

namespace DspIO
{
    internal static class ActivityContext
    {
        public const int DefaultLeg = 0;

        public static FormQueueServerLayout<T> AtDefaultLeg<T>(this T dspObject)
            where T : class, FormSetServerLayout
        {
            return new FormQueueServerLayout<T>(dspObject, DefaultLeg);
        }
    }
}
