/*
 * Creates channel switch inputs: BuildOne, overriding the SourceDeviceIOBuilder hook, returns a
 * new ChannelSwitchInput for the given slot and number.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
  internal sealed class ContextEditorDirectoryManager : SourceDeviceIOBuilder<ChannelSwitchInput>
  {
    public ContextEditorDirectoryManager()
    {
    }

    /// <summary>
    /// The number is passed through unchanged, with no range check here.
    /// </summary>
    protected override ChannelSwitchInput BuildOne(Slot slot, int number)
    {
      return new ChannelSwitchInput(slot, number);
    }
  }
}
