namespace PRIRORA.SB_32_24.Driver {
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Control;
  using PRIRORA.UtilsLib;
}
