#define CONTRACTS_FULL
namespace PRIRORA.UtilsLib {
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;

  /// <summary>This enumeration is used to choose a kind of device information.</summary>
  public enum DeviceTable {
    #region Constants
    /// <summary>
    /// The values run from 0 to 8 in steps of one, so a cast from an int is in range only for 0
    /// through 8.
    /// </summary>
    loadRequired = 0,

    previousCategory = 1,

    nameCollection = 2,

    activeLine = 3,

    lastId = 4,

    uriLength = 5,

    idToken = 6,

    previousManager = 7,

    rootWrapper = 8,
    #endregion
  }
}
