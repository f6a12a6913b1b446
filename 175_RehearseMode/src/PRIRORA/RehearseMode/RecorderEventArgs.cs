using System;

namespace PRIRORA.RehearseMode
{
    /// <summary>
    /// Names the recorder that an attach, detach, create or remove event is about. No file of the first
    /// commit holds this class; it is written from its callers.
    /// </summary>
    public class RecorderEventArgs : EventArgs
    {
        public RecorderEventArgs(Recorder recorder)
        {
            Recorder = recorder;
        }

        public Recorder Recorder { get; }
    }
}
