using System.ComponentModel;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// Sorting parameters for Dante devices
  /// </summary>
  public enum DanteDeviceSortParameter
  {
    /// <summary>
    /// This is the first member, so it is the default value; the sorter leaves the order unchanged
    /// when it is selected.
    /// </summary>
    [Description("None")]
    None, // Default value for no selected sorting

    [Description("Alphanumeric")]
    Alphanumeric,

    [Description("DeviceType")]
    DeviceType,

    [Description("IpAddress")]
    IpAddress,

    [Description("Discovered")]
    Discovered
  }
}
