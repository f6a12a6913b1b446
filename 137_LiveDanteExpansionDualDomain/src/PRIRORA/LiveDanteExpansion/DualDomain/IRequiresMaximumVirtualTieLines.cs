using System;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Implemented by components that may require the maximum virtual-tie-line count.
    /// Implementers toggle <see cref="RequiresMaximumVtls"/> and raise
    /// <see cref="RequiresMaximumVtlsChanged"/> so dependents can react.
    /// </summary>
    public interface IRequiresMaximumVirtualTieLines
    {
        /// <summary>
        /// True when the maximum virtual-tie-line count is required.
        /// </summary>
        bool RequiresMaximumVtls { get; }
        /// <summary>
        /// Fires when the value of <see cref="RequiresMaximumVtls"/> changes.
        /// </summary>
        event EventHandler RequiresMaximumVtlsChanged;
    }
}
