namespace PRIRORA.SB_32_24.Driver {
  using PRIRORA.Enums;
  using PRIRORA.SolraLor.Parameters;
  using PRIRORA.Severity;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.UtilsLib;

  using IOParameter = SolraLor.Parameter;
}
