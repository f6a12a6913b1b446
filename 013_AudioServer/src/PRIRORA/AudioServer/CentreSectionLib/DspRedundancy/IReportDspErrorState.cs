using System;

namespace PRIRORA.AudioServer.CentreSectionLib.DspRedundancy
{
    /// <summary>
    /// Something that can put a DSP rank into an error state (one network of the DSP, for
    /// example), and tells when that state changes.
    /// </summary>
    public interface IReportDspErrorState
    {
        bool HasErrorState { get; }

        event EventHandler HasErrorStateChanged;
    }
}
