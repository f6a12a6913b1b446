#region Imports

using PRIRORA.SB_16_12.Driver;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

#endregion

namespace SB_16_12.Driver
{
  /// <summary>
  /// Creates one channel-switch input per number within the slot. The count is set by the caller,
  /// which uses half the RENSAVIA input count.
  /// </summary>
  internal sealed class ChannelSwitchInputBuilder : SourceDeviceIOBuilder<ChannelSwitchInput>
  {
    #region SourceDeviceIOBuilder<ChannelSwitchInput> Members

    protected override ChannelSwitchInput BuildOne(Slot slot, int number)
    {
      return new ChannelSwitchInput(slot, number);
    }

    #endregion
  }

  /// <summary>
  /// Creates one Dante module per number. The count comes from DanteModuleCount, and no modules are
  /// built when it is zero.
  /// </summary>
  internal sealed class DanteModuleBuilder : SourceDeviceIOBuilder<DanteModule>
  {
    #region SourceDeviceIOBuilder<DanteModule> Members

    protected override DanteModule BuildOne(Slot slot, int number)
    {
      return new DanteModule(slot, number);
    }

    #endregion
  }
}
