/*
 * Builds the audio channels for a slot. Each channel override calls the static
 * SortToolboxAndReplaceDomain of its channel type, passing the slot and the count held by the
 * AudioDeviceIOBuilder base.
 */
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;

namespace SB_32_24.Driver
{
  internal sealed class PageLoaderDirectoryManager : AudioDeviceIOBuilder<ContextDictionaryDirectoryManager, XmlFileTreeDirectoryManager>
  {
    public PageLoaderDirectoryManager()
      : base()
    {
    }

    /// <summary>
    /// InputCount from the base is passed on unchanged; this method does no counting or filtering
    /// of its own.
    /// </summary>
    protected override IEnumerable<ContextDictionaryDirectoryManager> BuildInputChannels(Slot slot)
    {
      return ContextDictionaryDirectoryManager.SortToolboxAndReplaceDomain(slot, this.InputCount);
    }

    /// <summary>
    /// Outputs use XmlFileTreeDirectoryManager with the base OutputCount, the same output type as
    /// the other audio builders that pair it with a different input type.
    /// </summary>
    protected override IEnumerable<XmlFileTreeDirectoryManager> BuildOutputChannels(Slot slot)
    {
      return XmlFileTreeDirectoryManager.SortToolboxAndReplaceDomain(slot, this.OutputCount);
    }
  }
}
