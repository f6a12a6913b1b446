using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Implements an MEF component that handles Dante device drivers
    /// whose name changes after construction.
    /// </summary>
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceNameChangedComponentBuilder
        : DeviceComponentBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceNameChangedComponentBuilder"/> class.
        /// </summary>
        [ImportingConstructor]
        private DeviceNameChangedComponentBuilder(EditorSetDatabaseEditor source)
            : base()
        {
            // The target is taken once from the imported source and used for every later name
            // change.
            nameChangeTarget = source.ToggleCommand;
        }

        /// <summary>
        /// Handles a device driver that had its name changed after construction.
        /// </summary>
        protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
        {
            // The base handling runs before the target is updated.
            base.HandleDeviceNameChanged(danteDeviceDriver);
            // ReducePlugin runs before AddEmulator for each renamed driver.
            nameChangeTarget.ReducePlugin();
            nameChangeTarget.AddEmulator(danteDeviceDriver);
        }

        private readonly PartitionDatabaseEditor nameChangeTarget;
    }
}
