/*
 * Declares two index-based operations with the same parameter shapes as ReferenceTreeRegistryTree:
 * one takes a snapshot memento, the other a file site and addins.
 */
namespace PRIRORA.GenericFunctionLib
{
  using System.Collections.Generic;

  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;

  public interface ServerTableRegistryTree
  {
    #region General

    void ConnectWindow(
      int index,
      SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento);

    void TestStream(int index, FileSiteRegistryTree fileSite, List<AddinStackRegistryTree> addins);

    #endregion
  }
}
