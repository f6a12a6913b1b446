/*
 * Lists Dante device models, each with a Description attribute that holds its display text, plus
 * Offline and None entries.
 */
namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// Represents the Dante Model number of the device
  /// </summary>
  public enum DeviceType
  {
    /// <summary>
    /// The display text differs from the member name: Sb88 is shown as "SB 8.8", and Sb88Comp as
    /// "SB 8.8 (Comp)".
    /// </summary>
    [System.ComponentModel.Description("SB 8.8")]
    Sb88,

    [System.ComponentModel.Description("SB 8.8 (Comp)")]
    Sb88Comp,

    [System.ComponentModel.Description("SB i16")]
    Sbi16,

    [System.ComponentModel.Description("SB i16 (Comp)")]
    Sbi16Comp,

    [System.ComponentModel.Description("SB 16.12")]
    Sb1612,

    [System.ComponentModel.Description("SB 16.12 (Comp)")]
    Sb1612Comp,

    [System.ComponentModel.Description("SB 32.24")]
    Sb3224,

    [System.ComponentModel.Description("SB 32.24 (Comp)")]
    Sb3224Comp,

    [System.ComponentModel.Description("A16.D16")]
    A16D16,

    [System.ComponentModel.Description("A32")]
    A32,

    [System.ComponentModel.Description("D64")]
    D64,

    [System.ComponentModel.Description("Offline")]
    Offline,

    [System.ComponentModel.Description("None")]
    None
  }
}
