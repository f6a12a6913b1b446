namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RoutingEngine;

    /// <summary>
    ///   Provides a default implementation for some class members that are only of interest to
    ///   out-of-the-box Dante Domain Manager and are not overridable by plugins.
    /// </summary>
    internal abstract class AssignmentConflictsHandlerDefaults : IHandlesAssignmentConflicts
    {
        /// <summary>
        /// This is the base for plugin-free handlers. Both failure callbacks are intentional
        /// no-ops.
        /// </summary>
        protected AssignmentConflictsHandlerDefaults ()
        {
        }

        /// <summary>
        /// A route that fails to transfer is dropped silently by default.
        /// </summary>
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute (PRIRORA.RoutingEngine.AddressedRoutesSpecifier availableRoutesSpecifier, Result result, DanteDeviceDriver newDevice)
        {
        }

        /// <summary>
        /// A settings transfer failure is ignored by default.
        /// </summary>
        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings (DeviceSettings oldDeviceSettings, DanteDeviceDriver newDevice)
        {
        }
    }
}
