using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// iDevice component which contains a name useful to support staff.
    /// </summary>
    public interface IDiagnosticComponent
    {
        /// <summary>
        /// Get the name of the component as presented to the user via the User Interface.
        /// </summary>
        string UserFriendlyName { get; }

        /// <summary>
        /// Get the name of the component as presented in the codebase.  This is useful for indicating the exact element
        /// when isolating faults.
        /// </summary>
        string SystemName { get; }
    }
}
