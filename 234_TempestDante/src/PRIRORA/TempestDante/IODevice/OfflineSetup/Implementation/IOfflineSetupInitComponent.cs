namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Marks an offline setup part that MEF creates at start-up: each one is exported under this
    /// type and composed by the bootstrap component that imports them all.
    /// </summary>
    public interface IOfflineSetupInitComponent
    {
    }
}
