using PRIRORA.WelveZo.Device;

namespace PRIRORA.TempestDante.IODevice.Control
{
  /// <summary>
  /// Implemented by components that follow a master RenraTroDeviceComponent, which can be replaced
  /// through the setter.
  /// </summary>
  public interface ISlavedToRenraTroDeviceComponent
  {
    /// <summary>
    /// Gets or sets the <see cref="RenraTroDeviceComponent"/> serving as
    /// the master.
    /// </summary>
    RenraTroDeviceComponent RenraTroDeviceComponent { get; set; }
  }
}
