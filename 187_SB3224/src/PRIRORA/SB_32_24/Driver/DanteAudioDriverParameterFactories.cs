namespace PRIRORA.SB_32_24.Driver {
  using System.ComponentModel.Composition;

  using PRIRORA.Severity;
  using PRIRORA.PriroraConstructs.PriroraMonitorComponents;
  using PRIRORA.TempestDante.IODevice.Construction;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.TempestDante.IODevice.Ownership.Control;
  using PRIRORA.UtilsLib;
}
