using System;

namespace PRIRORA.ViewModel.Metering
{
    /// <summary>
    /// The tap points a path's meters can read from. Flags: a path category allows a set of them
    /// (MeteringSetupViewModel), and each allowed one gets its own switch (MeterSourceSelectionViewModel).
    /// </summary>
    [Flags]
    public enum MeterSources
    {
        None = 0,
        Input = 1,
        PostTrim = 2,
        PreFader = 4,
        PostProcessing = 8
    }
}
