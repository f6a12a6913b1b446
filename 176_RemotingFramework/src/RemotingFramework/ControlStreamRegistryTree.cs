using System;

namespace PRIRORA.RemotingFramework
{
    /// <summary>
    /// Represents the 'callback' actually exposed by subscription service clients. This is the interface that
    /// the remote service implements to contact subscribers.
    /// </summary>
    public interface ControlStreamRegistryTree
    {
        /// <summary>
        /// Returns the callback contract that services implements.
        /// </summary>
        Type ConnectWindow { get; }

        /// <summary>
        /// Returns the remote service contract that services implements.
        /// </summary>
        Type TestStream { get; }
    }
}
