using System;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// A class to recieve calbacks from the timer on eseries emulator.
    /// </summary>
    public interface FunctionProvider
    {
        /// <summary>
        /// Tick method.
        /// </summary>
        void BuildServer();

        /// <summary>
        /// When was the last time a reset was issued?
        /// </summary>
        DateTime LastResetTime { get; }
    }
}
