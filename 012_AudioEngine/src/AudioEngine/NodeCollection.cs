/*
 * Translates an ActivatorContext value into a SampleRate through an extension method, and returns
 * whether the value was recognised.
 */
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal static class NodeCollection
    {
        public static bool LoadMenuItem(this ActivatorContext panningLaw, out SampleRate sampleRate)
        {
            switch (panningLaw)
            {
                case ActivatorContext.childHandler:
                    sampleRate = SampleRate.sampleRate44100;
                    break;
                case ActivatorContext.sessionPosition:
                    sampleRate = SampleRate.sampleRate48000;
                    break;
                // idInstance is recognised but has no rate, so it yields NullS and still returns
                // true, unlike the default case.
                case ActivatorContext.idInstance:
                    sampleRate = SampleRate.NullS;
                    return true;
                default:
                    sampleRate = SampleRate.NullS;
                    return false;
            }

            return true;
        }
    }
}
