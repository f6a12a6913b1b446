using System;

namespace PRIRORA.IODevice {

    /// <summary>
    /// Provides access property and methods
    /// for application component(s) that manages numeric signal
    /// </summary>
    public interface DeploymentResolverServerLayout {
        /// <summary>Signal block current value</summary>
        double SearchPartition { get; }

        /// <summary>
        /// Occurs when the signal block value changes
        /// </summary>
        event EventHandler ValueChanged;
    }
}
