namespace AudioEngine
{
    /// <summary>
    /// A process block whose DSP reports whether it is running (the BLITS generator, the loudness
    /// meter). The running state received from the DSP is set through this interface.
    /// </summary>
    public interface IRunningState
    {
        bool IsRunning { set; }
    }
}
