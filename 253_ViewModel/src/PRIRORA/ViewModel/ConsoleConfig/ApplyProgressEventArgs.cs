using System;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// A report of a console configuration apply: Complete once the server has answered every
    /// value sent. Written from its caller (193's LiveConsoleConfigViewModel).
    /// </summary>
    public class ApplyProgressEventArgs : EventArgs
    {
        public ApplyProgressEventArgs(bool complete)
        {
            Complete = complete;
        }

        public bool Complete { get; private set; }
    }
}
