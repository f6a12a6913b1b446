/*
 * Maps each supported BitmapDesigner rate id to its SampleRate, from 44.1 kHz up to 768 kHz, and
 * exposes the lookup as the LoadPage extension method. ImageCollection uses it to decode the id in
 * message 55.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    static class PluginStack
    {
        static readonly Dictionary<BitmapDesigner, SampleRate> sampleRates = new Dictionary<BitmapDesigner, SampleRate>
        {
            { BitmapDesigner.nextPropStore,       SampleRate.R44Point1 },
            { BitmapDesigner.timerInstance,    SampleRate.R48 },
            { BitmapDesigner.wrapperDisposed,  SampleRate.R88Point2 },
            { BitmapDesigner.handlerDisposed,  SampleRate.R96 },
            { BitmapDesigner.outputLength,     SampleRate.R176Point4 },
            { BitmapDesigner.firstKeywords,     SampleRate.R192 },
            { BitmapDesigner.filterInitialized,      SampleRate.R352Point8 },
            { BitmapDesigner.firstName,      SampleRate.R384 },
            { BitmapDesigner.activeManager,  SampleRate.R705Point6 },
            { BitmapDesigner.syncObjectCache,  SampleRate.R768 }
        };

        public static bool LoadPage(this BitmapDesigner rateId, out SampleRate sampleRate)
        {
            // An unmapped id returns false and leaves sampleRate at its default value.
            return sampleRates.TryGetValue(rateId, out sampleRate);
        }
    }
}
