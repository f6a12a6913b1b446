// Stand-in for JetBrains.Profiler.Api's MeasureProfiler and MeasureFeatures: no profiler is ever
// attached here, so no feature is reported and the collection calls do nothing.
using System;

namespace JetBrains.Profiler.Api
{
    [Flags]
    public enum MeasureFeatures
    {
        None = 0,
        /// <summary>A profiler is attached and ready to collect.</summary>
        Ready = 1,
        /// <summary>The attached profiler can be detached.</summary>
        Detach = 2
    }

    public static class MeasureProfiler
    {
        /// <summary>What the attached profiler offers: nothing, as none is attached.</summary>
        public static MeasureFeatures GetFeatures()
        {
            return MeasureFeatures.None;
        }

        public static void StartCollectingData()
        {
        }

        public static void SaveData()
        {
        }

        public static void DropData()
        {
        }

        public static void Detach()
        {
        }
    }
}
