/*
 * Builds the audio channels for a slot. The input override calls
 * IconServiceDirectoryManager.SortToolboxAndReplaceDomain and the output override calls
 * ReferenceTableDirectoryManager.SortToolboxAndReplaceDomain, each with the slot and the matching
 * count from the AudioDeviceIOBuilder base.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;

namespace SB_32_24.Driver
{
  internal sealed class ResourceQueueDirectoryManager : AudioDeviceIOBuilder<IconServiceDirectoryManager, ReferenceTableDirectoryManager>
  {
    public ResourceQueueDirectoryManager() : base()
    {
    }

    /// <summary>
    /// InputCount from the base is passed on unchanged, with no counting done here.
    /// </summary>
    protected override IEnumerable<IconServiceDirectoryManager> BuildInputChannels(Slot slot)
    {
      return IconServiceDirectoryManager.SortToolboxAndReplaceDomain(slot, this.InputCount);
    }

    /// <summary>
    /// OutputCount from the base is passed on unchanged; outputs use
    /// ReferenceTableDirectoryManager.
    /// </summary>
    protected override IEnumerable<ReferenceTableDirectoryManager> BuildOutputChannels(Slot slot)
    {
      return ReferenceTableDirectoryManager.SortToolboxAndReplaceDomain(slot, this.OutputCount);
    }
  }
}
