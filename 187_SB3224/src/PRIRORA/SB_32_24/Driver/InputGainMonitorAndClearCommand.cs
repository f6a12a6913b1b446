namespace PRIRORA.SB_32_24.Driver {
  using System.ComponentModel.Composition;

  using PRIRORA.SolraLor.Parameter;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.UtilsLib;
}
