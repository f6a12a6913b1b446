/*
 * Declares two index-based operations; one takes a SnapshotGenericStorageMemento, the other a file
 * site and a list of addins.
 */
namespace PRIRORA.GenericFunctionLib
{
  using System.Collections.Generic;

  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  public interface ReferenceTreeRegistryTree
  {
    #region General

    void LoadWindow(
      int index,
      SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento);

    void QuoteSymbol(int index, FileSiteRegistryTree fileSite, List<AddinStackRegistryTree> addins);

    #endregion
  }
}
