
namespace PRIRORA.TempestDante.IODevice.Ownership.Control
{
    /// <summary>
    /// Interface for providing access to LocalHostOwnership property
    /// </summary>
    public interface IProvidesLocalHostOwnership
    {
        /// <summary>
        /// <see cref="LocalHostOwnership" /> associated with
        /// a <see cref="DanteDeviceDriver" /> or <see cref="LocalDeviceDriver" />
        /// </summary>
        LocalHostOwnership LocalHostOwnership { get; }
    }
}
