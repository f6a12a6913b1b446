/*
 * Classifies PatchR devices: it passes "PatchR" to the base class, reports one fixed model
 * identifier, and gives a default device name.
 */
using System.Collections.Generic;
using SolteRen;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.PatchR.Driver
{
  public sealed class DeviceClassification : PriroraDeviceClassification
  {
    private static readonly Id64 nameToken = new Id64(new byte[] { 0, 0, 0, 0, 0, 171, 23, 158 });
    public DeviceClassification() : base("PatchR") { }
    public override IEnumerable<Id64> ModelIds
    {
      // The sequence yields this single identifier and nothing else.
      get { yield return nameToken; }
    }
    public override string DefaultName => "PRIRORA-NetIO-PatchR";
  }
}
