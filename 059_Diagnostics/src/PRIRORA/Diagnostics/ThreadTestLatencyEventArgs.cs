using System;
using System.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Simple EventArgs class
    /// </summary>
    public class ThreadTestLatencyEventArgs : EventArgs
    {
        /// <summary>
        /// Priority of the thread that has been observed to run late.
        /// </summary>
        public ThreadPriority Priority { get; set; }

        /// <summary>
        /// The measured latency (in millisecs)
        /// </summary>
        public float Latency { get; set; }
    }
}
