/*
 * Builds the audio channels for a slot. The input override calls
 * MemoryTreeDirectoryManager.SortToolboxAndReplaceDomain and the output override calls
 * XmlFileTreeDirectoryManager.SortToolboxAndReplaceDomain, each with the slot and the matching
 * count from the AudioDeviceIOBuilder base.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;

namespace SB_32_24.Driver
{
  internal sealed class RegistryAttributeDirectoryManager : AudioDeviceIOBuilder<MemoryTreeDirectoryManager, XmlFileTreeDirectoryManager>
  {
    public RegistryAttributeDirectoryManager()
      : base()
    {
    }

    /// <summary>
    /// InputCount from the base is passed on unchanged; inputs here use MemoryTreeDirectoryManager.
    /// </summary>
    protected override IEnumerable<MemoryTreeDirectoryManager> BuildInputChannels(Slot slot)
    {
      return MemoryTreeDirectoryManager.SortToolboxAndReplaceDomain(slot, this.InputCount);
    }

    /// <summary>
    /// Outputs use the same XmlFileTreeDirectoryManager type and OutputCount as the page loader
    /// builder.
    /// </summary>
    protected override IEnumerable<XmlFileTreeDirectoryManager> BuildOutputChannels(Slot slot)
    {
      return XmlFileTreeDirectoryManager.SortToolboxAndReplaceDomain(slot, this.OutputCount);
    }
  }
}
