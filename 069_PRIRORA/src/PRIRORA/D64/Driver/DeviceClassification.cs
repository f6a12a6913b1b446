using System;
using System.Collections.Generic;
using SolteRen;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.D64.Driver {
  /// <summary>
  /// A device classification for a generic device type.
  /// This classification is used to factor a device driver for any
  /// device with at least one of the model IDs listed in the
  /// 'ModelIds' property.
  /// </summary>
  public sealed class DeviceClassification : PriroraDeviceClassification {

    /// <summary>
    /// The eight bytes are compared as a Dante model id; a device reporting any other id is not
    /// matched by this classification.
    /// </summary>
    private static readonly Id64 modelId = new Id64(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0xAB, 0x17, 0x9B });
    /// <summary>
    /// Initializes this instance with the "D64" device class.
    /// </summary>
    public DeviceClassification() : base("D64") {
    }

    /// <summary>
    /// Gets the set of Dante device model identifiers handled by this device
    /// classification.
    /// </summary>
    public override IEnumerable<Id64> ModelIds {
      get {
        // Exactly one model id is yielded, so only that model selects this driver.
        yield return modelId;
      }
    }
    /// <summary>
    /// Gets the name used to identify a device with no network name.
    /// </summary>
    public override String DefaultName {
      get {
        // Used only when the device has no network name of its own.
        return "PRIRORA-NetIO-SBd64";
      }
    }
  }
}
